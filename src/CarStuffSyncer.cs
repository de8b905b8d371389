/*
 * Keeps a car's lights, flares and engine sounds matching on every peer through Fusion RPCs that
 * any peer may send and all peers receive. RPC_DriverEntered switches the driver lights, flares,
 * engine sounds and an emissive material together, and moves the car body to layer 0, with a
 * coroutine restoring layer 9 one second later. RPC_SetLights switches either the red set or the
 * reverse set of lights and flares.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using System.Collections;

public class CarStuffSyncer : NetworkBehaviour
{
    [Header("I disable the car body's layer interactable for one second because of the input auth bug.")]
    [SerializeField] private GameObject carBody;
    [SerializeField] private MeshRenderer lightMat;
    [SerializeField] private Light[] redlights;
    [SerializeField] private LensFlareComponentSRP[] redlightFlares;
    [SerializeField] private Light[] revlights;
    [SerializeField] private LensFlareComponentSRP[] revlightFlares;
    [SerializeField] private AudioSource[] engineSounds;
    [SerializeField] private Light[] driverlights;
    [SerializeField] private LensFlareComponentSRP[] driverlightFlares;


    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_DriverEntered(bool entered, RpcInfo info = default)
    {
        // This stops every coroutine running on this component, not only the layer restore.
        StopAllCoroutines();
        StartCoroutine(DisableCarBodyInteractableForOneSecond());

        if (lightMat)
            if (entered)
            {
                // Only material slot 2 of the renderer is changed; its emission keyword and GI
                // flag switch together, so global illumination treats it as emissive only while a
                // driver is in.
                lightMat.materials[2].EnableKeyword("_EMISSION");
                lightMat.materials[2].globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            }
            else
            {
                lightMat.materials[2].DisableKeyword("_EMISSION");
                lightMat.materials[2].globalIlluminationFlags = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
            }

        foreach (var item in driverlights)
            item.enabled = entered;
        foreach (var item in driverlightFlares)
            item.enabled = entered;
        foreach (var item in engineSounds)
            item.enabled = entered;
    }

    private IEnumerator DisableCarBodyInteractableForOneSecond()
    {
        carBody.layer = 0;
        // A new driver event during this wait stops this coroutine and starts the wait again.
        yield return CommonVars.oneSec;
        carBody.layer = 9;
    }

    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RPC_SetLights(bool redlight, bool on, RpcInfo info = default)
    {
        // redlight picks which pair of arrays is switched; the other pair keeps its state.
        if (redlight)
        {
            foreach (var item in redlights)
                item.enabled = on;
            foreach (var item in redlightFlares)
                item.enabled = on;
        }
        else
        {
            foreach (var item in revlights)
                item.enabled = on;
            foreach (var item in revlightFlares)
                item.enabled = on;
        }
    }
}
