/*
 * Runs the local player's third-person orbit camera: the mouse sets yaw and pitch around a focus
 * point that trails the player, the scroll wheel sets zoom, and a box cast brings the camera
 * closer when something lies between it and the player. LateUpdate builds the pose from these
 * values, while FixedUpdate sets the target distance that SetDistance eases toward. FocusOnObject
 * moves the camera onto another transform, and EndFocusOnObject blends it back to following.
 * PlayerInteract uses the rotation lock counter, the distance range and the camera.
 */
using Mirror;
using System.Collections;
using System.Linq.Expressions;
using UnityEngine;

public class PlayerLook : NetworkBehaviour
{
    [HideInInspector] new public Transform transform;

    [HideInInspector] public InputManager input;
    public PlayerMovement playerMovement;
    private Transform playerTransform;
    [HideInInspector] new public Camera camera;

    private float x;
    private float y;

    /// <summary>
    /// Curve from (0,0) to (1,1) that EnableFollowPlayer reads to blend the camera back to the
    /// player.
    /// </summary>
    private static readonly Keyframe[] keys = new Keyframe[] { new(0, 0, 0, 1), new(1, 1, 3.225f, 0) };
    private static readonly AnimationCurve returnToFollowCurve = new(keys);

    [Space(20)]
    public float lookSensitivity = 0.05f;
    public float zoomSensitivity = 2;

    [Space(20)]
    [SerializeField]
    private Vector2 offset;

    [Space(20)]
    public float minYAngle;
    public float maxYAngle;

    [HideInInspector] public float distance;
    private float targetDistance;
    private float lastManualDistance;

    [Space(20)]
    [SerializeField]
    private float defaultDistance = 6;
    public float minDistance = 1.75f;
    public float maxDistance = 20;
    [SerializeField]
    private float distanceLerpSpeed = 5;

    [SerializeField]
    private LayerMask obstructionMask;

    private Vector3 cameraHalfExtents;

    [HideInInspector]
    public Vector3 focusPosition;

    [Space(20)]
    [Min(0)]
    [SerializeField]
    private float followDistance = 0.5f;
    [Range(0, 1)]
    [SerializeField]
    private float focusCentering = 0.9f;
    [SerializeField]
    private float returnToFollowSpeed = 0.4f;

    private bool focusedOnObject;

    [SerializeField]
    private float objectFocusSpeed;

    /// <summary>
    /// Holds whichever focus coroutine is running, so starting a new transition can stop the old
    /// one first.
    /// </summary>
    IEnumerator moveToFocusObjectCoroutine;

    /// <summary>
    /// 1 places the camera exactly at its computed pose; values below 1 blend from the current pose
    /// during the return after an object focus.
    /// </summary>
    private float followInterpolation;
    private float followInterpolateAmount;

    private int _rotationLockRequests = 0;
    public int RotationLockRequests
    {
        get
        {
            return _rotationLockRequests;
        }
        set
        {
            _rotationLockRequests = value;
            if (_rotationLockRequests < 0)
            {
                _rotationLockRequests = 0;
            }
        }
    }

    [HideInInspector] public float fov;

    public void OnConnected()
    {
        input = playerMovement.GetComponent<InputManager>();
        if (!input.localPlayer.isLocalPlayer)
        {
            return;
        }

        transform = gameObject.transform;
        transform.SetParent(FloatingWorldOrigin.origin);
        playerTransform = playerMovement.gameObject.transform;

        camera = GetComponent<Camera>();

        // Any ScrollAction event resets zoom to the default distance.
        input.ScrollAction += ResetDistance;
        distance = defaultDistance;
        targetDistance = defaultDistance;
        lastManualDistance = defaultDistance;

        SetCameraHalfExtents();

        focusPosition = playerTransform.localPosition;

        followInterpolation = 1;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        fov = camera.fieldOfView;
    }

    private void LateUpdate()
    {
        if (!input.localPlayer.isLocalPlayer)
        {
            return;
        }
        if (!focusedOnObject)
        {
            if (RotationLockRequests == 0)
            {
                // ClampAngle only trims one 360 step from this frame's delta; yaw itself is not
                // wrapped.
                x += ClampAngle(input.MouseDelta.x * lookSensitivity);
                y -= ClampAngle(input.MouseDelta.y * lookSensitivity);
            }

            // The player's facing is taken before adding platform spin, so it follows only the
            // mouse.
            float newTargetRotation = x;

            if (playerMovement.LastConnectedRigidbody)
            {
                // Angular velocity is in radians per second; converting to degrees over this frame
                // turns the camera along with the rotating platform under the player.
                x += playerMovement.LastConnectedRigidbody.angularVelocity.y * Mathf.Rad2Deg * Time.deltaTime;
            }

            if (y > maxYAngle)
            {
                y = maxYAngle;
            }
            else if (y < minYAngle)
            {
                y = minYAngle;
            }

            SetDistance();

            SetFocusPosition();

            Quaternion rotation = Quaternion.Euler(y, x, 0);
            // Camera sits behind the focus at the current distance, shifted by the offset, in the
            // rotated frame.
            Vector3 position = (rotation * new Vector3(offset.x, offset.y, -distance)) + focusPosition;

            if (followInterpolation == 1)
            {
                transform.rotation = rotation;
                transform.localPosition = position;
            }
            else
            {
                transform.rotation = Quaternion.LerpUnclamped(transform.localRotation, rotation, followInterpolation);
                // The current position is first moved with the platform's velocity, then blended
                // toward the target by followInterpolation.
                transform.localPosition = Vector3.LerpUnclamped(transform.localPosition + playerMovement.velocityFromConnectedRigidbody * Time.deltaTime, position, followInterpolation);
            }

            playerMovement.targetRotation = newTargetRotation;
        }
    }

    private void FixedUpdate()
    {
        if (!input.localPlayer.isLocalPlayer)
        { return; }

        Quaternion rotation = transform.localRotation;

        Vector3 cameraForward = rotation * Vector3.forward;
        Vector3 nearClipOffset = cameraForward * camera.nearClipPlane;

        // The player positions cancel out, leaving forward*(nearClipPlane - distance): distance 6
        // and near plane 0.3 give a 5.7 backward vector and a 6.7 cast length.
        Vector3 direction = playerTransform.localPosition - (cameraForward * distance) + nearClipOffset - playerTransform.localPosition;

        float distanceWithNearClipOffset = direction.magnitude + 1;

        if (Physics.BoxCast(playerTransform.localPosition + playerMovement.velocityFromConnectedRigidbody * Time.fixedDeltaTime, cameraHalfExtents, direction / distanceWithNearClipOffset, out RaycastHit hit, rotation, distanceWithNearClipOffset,obstructionMask.value))
        {
            // An obstruction pulls the camera in to the hit distance; with none, the last distance
            // chosen with the scroll wheel returns.
            targetDistance = hit.distance;
        }
        else
        {
            targetDistance = lastManualDistance;
        }

        if (targetDistance > maxDistance)
        {
            targetDistance = maxDistance;
        }
        else if (targetDistance < minDistance)
        {
            targetDistance = minDistance;
        }
    }

    private void SetFocusPosition()
    {
        float distance = Vector3.Distance(playerTransform.localPosition, focusPosition);
        if (distance > 0.01f)
        {
            // The Lerp keeps this fraction of the focus's offset from the player, so with
            // focusCentering 0.9 about 10% of the offset remains after one second; below 0.01 the
            // previous amount is reused.
            followInterpolateAmount = Mathf.Pow(1 - focusCentering, Time.unscaledDeltaTime);
        }

        if (RotationLockRequests > 0 || distance > followDistance)
        {
            // Caps the kept fraction so the focus stays within followDistance of the player: an
            // offset of 2 with followDistance 0.5 keeps at most 0.25, leaving 0.5.
            followInterpolateAmount = Mathf.Min(followInterpolateAmount, followDistance / distance);
        }

        focusPosition = Vector3.Lerp(playerTransform.localPosition, focusPosition, followInterpolateAmount);
    }

    /// <summary>
    /// LateUpdate stops driving the camera while focused; the camera becomes a child of the target
    /// and eases to its local origin.
    /// </summary>
    public void FocusOnObject(Transform focus)
    {
        if (moveToFocusObjectCoroutine != null)
        {
            StopCoroutine(moveToFocusObjectCoroutine);
        }
        focusedOnObject = true;

        transform.SetParent(focus);
        moveToFocusObjectCoroutine = MoveToFocusObject();
        StartCoroutine(moveToFocusObjectCoroutine);
    }
    public void EndFocusOnObject()
    {
        if (moveToFocusObjectCoroutine != null)
        {
            StopCoroutine(moveToFocusObjectCoroutine);
        }

        // Moves the camera back under the floating origin and blends it back to following over
        // 1/returnToFollowSpeed seconds, which is 2.5 s at 0.4.
        transform.SetParent(FloatingWorldOrigin.origin);
        moveToFocusObjectCoroutine = EnableFollowPlayer();
        StartCoroutine(moveToFocusObjectCoroutine);
        focusedOnObject = false;
    }

    private IEnumerator EnableFollowPlayer()
    {
        followInterpolation = 0;
        float time = 0;
        while (time < 1)
        {
            time += Time.deltaTime * returnToFollowSpeed;
            if (time > 1)
            {
                time = 1;
            }

            followInterpolation = returnToFollowCurve.Evaluate(time);

            yield return null;
        }
        moveToFocusObjectCoroutine = null;
    }

    private IEnumerator MoveToFocusObject()
    {
        Vector3 initialPosition = transform.localPosition;
        Quaternion initialRotation = transform.localRotation;

        float time = 0;
        while (time < 1)
        {
            // Unscaled time keeps the move going when the time scale is zero; time is capped at 1
            // so the final frame ends exactly on the target.
            time += Time.unscaledDeltaTime * objectFocusSpeed;
            if (time > 1)
            {
                time = 1;
            }
            float timeValue = EaseFunctions.EaseOutQuintic(time);
            transform.localPosition = Vector3.LerpUnclamped(initialPosition, Vector3.zero, timeValue);
            transform.localRotation = Quaternion.LerpUnclamped(initialRotation, Quaternion.identity, timeValue);
            yield return null;
        }

        moveToFocusObjectCoroutine = null;
    }

    private void SetDistance()
    {
        if (input.ScrollDelta.y != 0)
        {
            // Scrolling changes the target and records it as the manual distance that FixedUpdate
            // returns to when nothing obstructs the camera.
            targetDistance += input.ScrollDelta.y * zoomSensitivity;
            lastManualDistance = targetDistance;
        }

        distance = Mathf.Lerp(distance, targetDistance, distanceLerpSpeed * Time.unscaledDeltaTime);
    }

    private void ResetDistance()
    {
        targetDistance = defaultDistance;
        lastManualDistance = defaultDistance;
    }

    public void SetCameraHalfExtents()
    {
        // Half-extents of the near clip plane: near 0.3 and fov 60 give a half-height of
        // 0.3*tan(30°) ≈ 0.173, and a 16:9 aspect gives a half-width of about 0.308.
        cameraHalfExtents = new Vector3(0, camera.nearClipPlane * Mathf.Tan(Mathf.Deg2Rad * camera.fieldOfView / 2), 0);
        cameraHalfExtents.x = cameraHalfExtents.y * camera.aspect;
    }

    /// <summary>
    /// Removes a single turn from values beyond ±360 (400 gives 40, -370 gives -10); values inside
    /// that range are returned as they are.
    /// </summary>
    public static float ClampAngle(float angle)
    {
        if (angle < -360)
        {
            angle += 360;
        }
        if (angle > 360)
        {
            angle -= 360;
        }
        return angle;
    }
}
