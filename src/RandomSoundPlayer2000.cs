/*
 * Plays a randomly chosen clip through an AudioSource, optionally at a random pitch, and also at
 * Awake when enabled.
 */
using UnityEngine;

public class RandomSoundPlayer2000 : MonoBehaviour
{
    [SerializeField]
    AudioSource mySource;
    public AudioClip[] sounds;
    [SerializeField]
    bool randomizePitch = false;
    [SerializeField]
    bool playOnAwake = true;

    void Awake()
    {
        if (mySource == null)
        {
            mySource = GetComponent<AudioSource>();
        }

        if (playOnAwake)
        {
            RandomIt();
        }
    }

    public void RandomIt()
    {
        // The integer Range excludes its upper bound, so three clips give index 0, 1 or 2.
        mySource.clip = sounds[Random.Range(0, sounds.Length)];

        if (randomizePitch)
        {
            mySource.pitch = Random.Range(0.75f, 1.5f);
        }

        mySource.Play();
    }
}
