// Stand-in for the vehicle store asset's VehicleCamera: the followed car and its camera views.
using System.Collections.Generic;
using UnityEngine;

public class VehicleCamera : MonoBehaviour
{
    public Transform target;
    public List<Transform> cameraSwitchView = new List<Transform>();
}
