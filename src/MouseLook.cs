// Attach to the object you want to rotate, or point to targets below.
// If you split yaw/pitch across two objects, good practice is to make
// pitch a child of yaw so that you get 'straight-forward' data for movement.
using UnityEngine;
using UnityEngine.UI;

public class MouseLook : MonoBehaviour {
	[Header("Input")]
	[SerializeField] bool useOnScreenInputWheneverItsOn;
	[SerializeField] bool holdDownMouseButtonToLook;
	[Header("Axes")]
	[SerializeField] bool rotateY = true;
	[SerializeField] float ySensitivity = 2f;
	[SerializeField] bool rotateX = true;
	[SerializeField] float xSensitivity = 2f;
	public float yLimit;
	public float xLimit = 80f;
	// Go ahead and point these at your yaw and pitch objects
	[Header("Targets (recommended: yaw=parent, pitch=child)")]
	[SerializeField] Transform yawTransform;
	[SerializeField] Transform pitchTransform;

	/// <summary>
	/// Inspector sensitivities captured on first enable. SetSensitivity scales from these, so
	/// repeated calls don't compound: xSensitivity 2 with a saved ViewSensitivity of 1.5 gives 3
	/// every time.
	/// </summary>
	private float originalYSensitivity;
	private float originalXSensitivity;
	private float yawOffset;
	private float pitchOffset;
	/// <summary>
	/// Local rotations captured once; the offsets are applied on top of them.
	/// </summary>
	private Quaternion baseYawRotation;
	private Quaternion basePitchRotation;
	private bool initialized;

	private void OnEnable()
	{
		if (yawTransform == null)
		{
			yawTransform = transform;
		}

		if (pitchTransform == null)
		{
			pitchTransform = transform;
		}

		if (originalXSensitivity == 0f && originalYSensitivity == 0f)
		{
			originalXSensitivity = xSensitivity;
			originalYSensitivity = ySensitivity;
		}

		if (!initialized)
		{
			baseYawRotation = yawTransform.localRotation;
			basePitchRotation = pitchTransform.localRotation;
			initialized = true;
		}

		// Each enable resets the offsets, returning the view to its base rotation.
		yawOffset = 0f;
		pitchOffset = 0f;
		ApplyRotation();
	}

	void Start()
	{
		SetSensitivity();
	}

	public void SetSensitivity()
	{
		float savedSensitivity = PlayerPrefs.GetFloat("ViewSensitivity", 1f);
		ySensitivity = originalYSensitivity * savedSensitivity;
		xSensitivity = originalXSensitivity * savedSensitivity;
	}

	void Update ()
	{
		if (!ShouldLook())
		{
			return;
		}

		var mouseD = Vector2.zero;

		if (useOnScreenInputWheneverItsOn && CommonVars.inputManager.onScreenInput)
		{
			mouseD = new Vector2(UltimateTouchpad.GetHorizontalAxis("Camera"), UltimateTouchpad.GetVerticalAxis("Camera"));
		}
		else
		{
			mouseD = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
		}

		if (rotateY)
		{
			yawOffset += ySensitivity * mouseD.x;
		}

		if (rotateX)
		{
			// Vertical input is subtracted, so upward movement gives a negative X rotation and
			// tilts the view up.
			pitchOffset -= xSensitivity * mouseD.y;
		}

		// A limit of zero or less leaves that axis unclamped. With the defaults, yaw is free and
		// pitch stays within ±80 degrees.
		if (yLimit > 0f)
		{
			yawOffset = Mathf.Clamp(yawOffset, -yLimit, yLimit);
		}
		if (xLimit > 0f)
		{
			pitchOffset = Mathf.Clamp(pitchOffset, -xLimit, xLimit);
		}

		ApplyRotation();
	}

	private bool ShouldLook() {
		if (holdDownMouseButtonToLook)
		{
			// In hold mode only the left button matters, and the chat state is ignored.
			return Input.GetMouseButton(0);
		}

		return !CommonVars.chatOpen;
	}

	private void ApplyRotation()
	{
		// When one transform handles both axes, a single Euler rotation combining pitch and yaw is
		// applied, so neither axis overwrites the other.
		if (yawTransform != null && yawTransform == pitchTransform)
		{
			float pitch = rotateX ? pitchOffset : 0f;
			float yaw = rotateY ? yawOffset : 0f;
			yawTransform.localRotation = baseYawRotation * Quaternion.Euler(pitch, yaw, 0f);
			return;
		}

		if (rotateY && yawTransform != null)
		{
			yawTransform.localRotation = baseYawRotation * Quaternion.Euler(0f, yawOffset, 0f);
		}

		if (rotateX && pitchTransform != null)
		{
			pitchTransform.localRotation = basePitchRotation * Quaternion.Euler(pitchOffset, 0f, 0f);
		}
	}
}
