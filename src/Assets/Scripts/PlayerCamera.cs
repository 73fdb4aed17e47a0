/*
 * Drives the owning player's view: while alive, the mouse turns the body on yaw and the camera on
 * clamped pitch; while PlayerDeath.dead is set, the camera orbits a smoothed focus point on the
 * body instead. After a 100 ms delay, non-owned copies delete their cameras and this script, and
 * the owned copy locks the cursor and becomes inst.
 */
using UnityEngine;
using Mirror;

public class PlayerCamera : NetworkBehaviour
{
    public static PlayerCamera inst;
    public float sensitivity;
    const float minX = -90, maxX = 90;
    public Camera cam, uiCam, modelCam;
    float rotY, rotX;

    private Vector3 focusPoint;
    private Vector2 mouseInput;
    private Vector2 orbitAngles = new Vector2(45f, 0f);
    private float focusRadius = 1.25f;
    private float focusCentering = 0.75f;
    private Vector3 camOffset = new Vector3(0, 2, 0);
    private float camDist = 10;

    async void Awake()
    {
        //needed for some reason..?
        await System.Threading.Tasks.Task.Delay(100);

        if(!base.hasAuthority)
        {
            Destroy(cam.gameObject);
            Destroy(uiCam.gameObject);
            Destroy(modelCam.gameObject);
            Destroy(this);
        } else {
            Cursor.lockState = CursorLockMode.Locked;
		    Cursor.visible = false;
            inst = this;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(!base.hasAuthority || GameState.GamePaused)
            return;
        if(!PlayerDeath.dead)
        {
            // These values are reset on every alive frame, so the next death orbit starts at a 45
            // degree downward pitch and yaw 0.
            cam.transform.localPosition = new Vector3(0, 0.25f, 0);
            orbitAngles = new Vector2(45f, 0f);
            rotY += Input.GetAxis("Mouse X") * sensitivity;
            rotX += Input.GetAxis("Mouse Y") * sensitivity;
            rotX = Mathf.Clamp(rotX, minX, maxX);
            transform.localEulerAngles = new Vector3(0, rotY, 0);
            cam.transform.localEulerAngles = new Vector3(-rotX, 0, 0);
        } else {
            // Mouse Y is negated, so moving the mouse up lowers orbitAngles.x and tilts the view
            // up.
            mouseInput = new Vector2(Input.GetAxis("Mouse Y") * -1f, Input.GetAxis("Mouse X"));
            Debug.Log("mouse input: " + mouseInput);

            UpdateFocusPoint();
            ManualRotation();
            Quaternion lookRotation = Quaternion.Euler(orbitAngles);
            Vector3 lookDirection = lookRotation * Vector3.forward;
            // The camera sits camDist back along the view direction from a point 2 units above the
            // focus.
            Vector3 lookPosition = focusPoint + camOffset - lookDirection * camDist;
            cam.transform.SetPositionAndRotation(lookPosition, lookRotation);
        }
        
    }

    void UpdateFocusPoint() {
        Vector3 targetPoint = this.transform.position;
		float distance = Vector3.Distance(targetPoint, focusPoint);
		// t is the share of the old focus kept. With centering 0.75, after 1 s (0.25^1) a quarter
		// of the gap remains. If the gap exceeds focusRadius, t shrinks so the focus stays within
		// 1.25 of the body.
		float t = 1f;
		if (distance > 0.01f && focusCentering > 0f) 
        {
			t = Mathf.Pow(1f - focusCentering, Time.deltaTime);
		}
		if (distance > focusRadius) 
        {
			t = Mathf.Min(t, focusRadius / distance);
		}
        focusPoint = Vector3.Lerp(targetPoint, focusPoint, t);
    }
    void ManualRotation() {
		if (mouseInput.x < -0.001f || mouseInput.x > 0.001f || mouseInput.y < -0.001f || mouseInput.y > 0.001f) 
        {
			orbitAngles += sensitivity * 200f * mouseInput * Time.unscaledDeltaTime;
		}
        orbitAngles.x = Mathf.Clamp(orbitAngles.x, -89, 89);
		// Wraps yaw back into the range 0 to 360.
		if (orbitAngles.y < 0f) {
			orbitAngles.y += 360f;
		}
        else if (orbitAngles.y >= 360f) {
			orbitAngles.y -= 360f;
		}
	}
}
