// Stand-in for the BuggyControl vehicle store asset: the control switch, engine sound and camera views the game touches.
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuggyControl : MonoBehaviour
{
    [Serializable]
    public class CarSounds
    {
        public AudioSource IdleEngine;
    }

    [Serializable]
    public class CarSetting
    {
        public List<Transform> cameraSwitchView = new List<Transform>();
    }

    public bool activeControl;
    public CarSounds carSounds = new CarSounds();
    public CarSetting carSetting = new CarSetting();
}
