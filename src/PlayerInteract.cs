/*
 * Handles the local player's aiming and interaction: a movable crosshair, deferred physics
 * raycasts that pick up, place, inspect or use objects, an outline on the airship part under the
 * crosshair, and an animated info panel. Input events only set a request flag and callback, and
 * FixedUpdate runs the raycast and calls the callback in the next physics step. Update places the
 * info panel and scales the rotation arrows, and FixedUpdate's ContinuousRaycast sizes and hides
 * that panel. Lock counters block interaction, and PlayerLook's counter stops camera rotation
 * while the crosshair is being moved.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Rendering;
using System;
using System.Linq;

public class PlayerInteract : NetworkBehaviour
{
    [HideInInspector] public PlayerMovement playerMovement;
    public PlayerLook playerLook;
    [HideInInspector] public Transform cameraTransform;
    public InputManager input;

    public static float interactDistance = 10;
    public static float crosshairSensitivity = 25;
    public static float crosshairMoveSpeed = 20;

    /// <summary>
    /// Excludes layers 2 and 8 from every raycast in this class; all other layers can be hit.
    /// </summary>
    public const int raycastLayerMask = ~(1 << 2 | 1 << 8);

    public ICollectable currentCollectable;
    public IInspectable currentInspectable;

    /// <summary>
    /// Single slots: a second request made before the next FixedUpdate replaces the stored
    /// callback, so only the last one runs.
    /// </summary>
    private Action<bool, RaycastHit> raycastHitCallback;
    private Action<bool, Transform> raycastTransformCallback;
    private bool raycastHitRequested;
    private bool raycastTransformRequested;

    public Action onInspect;

    public RectTransform crosshair;
    private bool customRaycastPosition;

    [HideInInspector] public bool lockCrosshairPosition;

    private Vector3 previousPlayerPosition;
    private Vector3 playerVelocity;

    public Material previewMaterialClear;
    public float previewColorLerpSpeed;

    [ColorUsage(true, true)]
    public Color previewColorClear;
    [ColorUsage(true, true)]
    public Color previewColorObstructed;

    [HideInInspector] public Color previewMaterialColor;

    public Transform rotationArrows;
    public Renderer horizontalArrow;
    public Renderer verticalArrow;
    [HideInInspector] public bool rotating;

    public float arrowScaleSpeed;

    private AirshipPart focusedAirshipPart;

    public Material outlineMaskMaterial;
    public Material outlineFillMaterial;

    private IInteractInfo currentInteractInfo;
    private bool interactInfoActive;
    [Space(20)]
    public RectTransform interactionTitleOutline;
    public RectOutline interactionInfoTitleOutline;
    public RectTransform interactionTitleBKG;
    public TextMeshProUGUI interactionTitleText;
    public RectTransform interactionDetailOutline;
    public RectOutline interactionInfoDetailOutline;
    public RectTransform interactionDetailBKG;
    public TextMeshProUGUI interactionTextLeft;
    public TextMeshProUGUI interactionTextRight;
    [Space(10)]
    public float interactInfoSpeed;
    public float interactTitleWidth;
    public float interactDetailWidth;
    /// <summary>
    /// The outline thickness set in the Inspector, saved in OnConnected as the target that the
    /// panel's outlines grow toward.
    /// </summary>
    float interactOutlineThickness;
    float interactInfoHeight;

    public Vector3 interactionInfoOffset;
    public float interactionInfoRotateAmount;
    public AnimationCurve interactionInfoScaleCurve;

    [HideInInspector] public RespawnStation respawnStation;

    /// <summary>
    /// Counts outstanding interaction locks; any value above zero blocks raycasts and placing.
    /// </summary>
    private int _interactionLockRequests = 0;
    public int InteractionLockRequests
    {
        get
        {
            return _interactionLockRequests;
        }
        set
        {
            // Clamped at zero, so surplus decrements cannot leave the counter negative and block a
            // later lock.
            _interactionLockRequests = value;
            if (_interactionLockRequests < 0)
            {
                _interactionLockRequests = 0;
            }
        }
    }

    public void OnConnected()
    {
        input = GetComponent<InputManager>();
        // Only the local player sets up camera, crosshair and input handlers; remote copies stop
        // here.
        if (!input.localPlayer.isLocalPlayer)
        {
            return;
        }

        playerMovement = GetComponent<PlayerMovement>();
        cameraTransform = playerLook.GetComponent<Transform>();
        // The arrows are moved under the floating-origin root, so they are no longer moved along
        // with the player.
        rotationArrows.SetParent(FloatingWorldOrigin.origin);
        // Saves the designed thickness, then zeroes it so the title outline starts collapsed and
        // grows in from nothing.
        interactOutlineThickness = interactionInfoTitleOutline.thickness;
        interactionInfoTitleOutline.thickness = 0;
        Enable();
    }

    private void OnEnable()
    {
        // input is only assigned in OnConnected, so an enable before connection skips subscribing.
        if (input)
        {
            Enable();
        }
    }

    private void OnDisable()
    {
        Disable();
    }

    public void Enable()
    {
        if (!input.localPlayer.isLocalPlayer)
        {
            return;
        }

        input.PrimaryActionPressed += RequestRaycastForCollectables;
        input.PrimaryInteractPressed += RequestRaycastForInteractables;

        input.SecondaryActionPressed += LockCrosshair;
        input.SecondaryActionReleased += UnlockCrosshair;
    }
    public void Disable()
    {
        if (!input.localPlayer.isLocalPlayer)
        {
            return;
        }

        input.PrimaryActionPressed -= RequestRaycastForCollectables;
        input.PrimaryInteractPressed -= RequestRaycastForInteractables;

        input.SecondaryActionPressed -= LockCrosshair;
        input.SecondaryActionReleased -= UnlockCrosshair;
    }

    private void LockCrosshair()
    {
        // Holding the secondary action stops camera rotation, so the mouse moves the crosshair
        // (see SetCrosshair) instead of the view.
        playerLook.RotationLockRequests++;
    }
    private void UnlockCrosshair()
    {
        playerLook.RotationLockRequests--;
    }

    /// <summary>
    /// Stores the color and writes it to the clear preview material's "BaseColor" property; returns
    /// the same color so the call can be used in an expression.
    /// </summary>
    public Color SetPreviewColor(Color color)
    {
        previewMaterialColor = color;
        previewMaterialClear.SetColor("BaseColor", color);
        return color;
    }

    private void Update()
    {
        print(input);
        if (!input.localPlayer.isLocalPlayer)
        { return; }

        SetCrosshair();

        // Keeps the info panel beside the crosshair in canvas space, where (0,0) is the screen
        // centre, so adding half the screen size gives pixels from the left or bottom edge.
        if (interactInfoActive)
        {
            Vector3 pos = crosshair.localPosition + interactionInfoOffset;

            float rightMargin = 110;
            float rightMarginPlaceHolder = interactionTitleBKG.rect.width + rightMargin;

            // Flips the panel to the left near the right edge: on a 1920-wide screen, pos.x 800 is
            // 1760 px from the left, leaving 160; with a 300-wide title the margin is 410, so
            // pos.x becomes 390.
            if (Screen.width - (pos.x + Screen.width / 2f) < rightMarginPlaceHolder)
            {
                pos -= new Vector3(rightMarginPlaceHolder, 0);
            }

            float topMargin = 75;
            float topMarginPlaceHolder = interactionTitleBKG.rect.height + topMargin;

            // Near the top edge the panel moves down by the title height plus 75, and near the
            // bottom edge it moves up by the same amount.
            if (Screen.height - (pos.y + Screen.height / 2f) < topMarginPlaceHolder)
            {
                pos -= new Vector3(0, topMarginPlaceHolder);
            }
            else if (pos.y + Screen.height / 2f < topMarginPlaceHolder)
            {
                pos += new Vector3(0, topMarginPlaceHolder);
            }

            interactionTitleBKG.localPosition = pos;

            // Tilts the panel from a base of 5 and 6 degrees by an amount that grows with the
            // crosshair's offset, scaled against a 1920x1080 reference.
            interactionTitleBKG.localEulerAngles = new Vector3(5 - crosshair.localPosition.y / 1080 * interactionInfoRotateAmount,
                6 + crosshair.localPosition.x / 1920 * interactionInfoRotateAmount, 0);

            // InverseLerp runs from maxDistance to minDistance, so the curve is read at 0 with the
            // camera fully zoomed out and at 1 fully zoomed in.
            interactionTitleBKG.localScale = Vector3.one * interactionInfoScaleCurve.Evaluate(Mathf.InverseLerp(playerLook.maxDistance, playerLook.minDistance, playerLook.distance));

            // The detail panel sits below the title, two vertical offsets lower, and copies its
            // rotation and scale.
            pos.y -= interactionInfoOffset.y * 2;
            interactionDetailBKG.localPosition = pos;
            interactionDetailBKG.localRotation = interactionTitleBKG.localRotation;
            interactionDetailBKG.localScale = interactionTitleBKG.localScale;
        }

        if (rotating)
        {
            // While rotating, the arrows ease toward full size, and the return skips the shrink
            // branch below.
            rotationArrows.localScale = Vector3.one * Mathf.Lerp(rotationArrows.localScale.x, 1, arrowScaleSpeed * Time.deltaTime);
            return;
        }
        else
        {
            if (rotationArrows.localScale.x > 0)
            {
                // Below 0.02 the arrows are snapped to zero and hidden; the Lerp that follows then
                // stays at zero.
                if (rotationArrows.localScale.x < 0.02f)
                {
                    rotationArrows.localScale = Vector3.zero;
                    rotationArrows.gameObject.SetActive(false);
                }
                rotationArrows.localScale = Vector3.one * Mathf.Lerp(rotationArrows.localScale.x, 0, arrowScaleSpeed * Time.deltaTime);
            }
        }
    }

    private void SetCrosshair()
    {
        // The crosshair follows the mouse only while the secondary action is held and no
        // interaction lock is active.
        if (input.SecondaryAction && InteractionLockRequests == 0)
        {
            if (!lockCrosshairPosition)
            {
                // Mouse delta is scaled by the look sensitivity times crosshairSensitivity, then
                // clamped to half the screen size on each axis so the crosshair stays on screen.
                Vector2 pos = crosshair.localPosition + (Vector3)input.MouseDelta * playerLook.lookSensitivity * crosshairSensitivity;
                if (pos.x < Screen.width * -0.5f)
                {
                    pos.x = Screen.width * -0.5f;
                }
                else if (pos.x > Screen.width * 0.5f)
                {
                    pos.x = Screen.width * 0.5f;
                }
                if (pos.y < Screen.height * -0.5f)
                {
                    pos.y = Screen.height * -0.5f;
                }
                else if (pos.y > Screen.height * 0.5f)
                {
                    pos.y = Screen.height * 0.5f;
                }

                crosshair.localPosition = pos;
                // Off-centre crosshair means raycasts must go through its screen point rather than
                // straight ahead from the camera.
                customRaycastPosition = true;
            }
        }
        else
        {
            if (crosshair.localPosition != Vector3.zero)
            {
                // After release the crosshair glides back to centre and snaps once within 0.1; it
                // keeps the custom ray until it is centred again.
                if (crosshair.localPosition.magnitude > 0.1f)
                {
                    crosshair.localPosition = Vector2.Lerp(crosshair.localPosition, Vector2.zero, crosshairMoveSpeed * Time.deltaTime);
                    customRaycastPosition = true;
                }
                else
                {
                    crosshair.localPosition = Vector2.zero;
                    customRaycastPosition = false;
                }
            }
            else
            {
                customRaycastPosition = false;
            }
        }
    }

    private void RequestRaycastForCollectables()
    {
        // While an item is held, the press tries to place it instead; a placement that returns
        // false keeps it held, and any lock ignores the press.
        if (currentCollectable != null)
        {
            if (InteractionLockRequests > 0)
            { return; }

            if (currentCollectable.Place())
            {
                currentInteractInfo = null;
                currentCollectable = null;
            }
            return;
        }

        RequestRaycast(RaycastForCollectables);
    }
    private void RaycastForCollectables(bool hit, Transform hitTransform)
    {
        if (hit)
        {
            if (hitTransform.TryGetComponent<ICollectable>(out ICollectable newCollectable))
            {
                currentCollectable = newCollectable;

                // The holder's transform and this component go to the item, which handles its own
                // attachment.
                currentCollectable.Collect(transform, this);

                if (newCollectable is IInteractInfo interactInfo)
                {
                    interactInfoActive = true;
                    interactionTitleBKG.gameObject.SetActive(true);
                    interactionDetailBKG.gameObject.SetActive(true);

                    interactionTextLeft.text = interactInfo.GetTextLeft();
                    interactionTextRight.text = interactInfo.GetTextRight();

                    // Detail panel height: 90 for the first line plus 65 for each extra, so 3
                    // lines give 90 + 2*65 = 220.
                    interactInfoHeight = 90 + ((interactInfo.GetTextLines() - 1) * 65);
                }
            }
        }
    }

    private void RequestRaycastForInteractables()
    {
        // A second press ends the current inspection; only two or more locks block this, so ending
        // still works with one lock outstanding.
        if (currentInspectable != null)
        {
            if (InteractionLockRequests > 1)
            { return; }
            currentInspectable.EndInteract(this);

            currentInspectable = null;
            return;
        }
        RequestRaycast(RaycastForInteractables);
    }
    private void RaycastForInteractables(bool hit, Transform hitTransform)
    {
        if (hit)
        {
            // Inspectables take priority; a hit object that is only IInteractable gets a one-shot
            // Interact call and is not stored.
            if (hitTransform.TryGetComponent<IInspectable>(out IInspectable newInspectable))
            {
                currentInspectable = newInspectable;
                onInspect?.Invoke();

                currentInspectable.BeginInteract(this);
            }
            else if (hitTransform.TryGetComponent<IInteractable>(out IInteractable newInteractable))
            {
                newInteractable.Interact(this);
            }
        }
    }

    /// <summary>
    /// Defers the cast to FixedUpdate; while locked, the callback is answered at once with a miss
    /// and a null transform.
    /// </summary>
    public void RequestRaycast(Action<bool, Transform> callback)
    {
        if (InteractionLockRequests > 0)
        {
            callback(false, null);
            return;
        }

        raycastTransformCallback = callback;
        raycastTransformRequested = true;
    }
    public void RequestRaycast(Action<bool, RaycastHit> callback)
    {
        if (InteractionLockRequests > 0)
        {
            // Same deferral for callers that need the full RaycastHit; a locked request gets a
            // miss with a default hit.
            callback(false, default);
            return;
        }

        raycastHitCallback = callback;
        raycastHitRequested = true;
    }

    private void FixedUpdate()
    {
        if (!input.localPlayer.isLocalPlayer)
        { return; }

        // Position change since the last physics step, scaled by fixedDeltaTime; CrosshairRay adds
        // it to the ray origin.
        playerVelocity = (playerMovement.transform.localPosition - previousPlayerPosition) * Time.fixedDeltaTime;
        previousPlayerPosition = playerMovement.transform.localPosition;

        // Each flag is cleared before its callback runs, so the request is served once per press.
        if (raycastTransformRequested)
        {
            raycastTransformRequested = false;
            raycastTransformCallback(RaycastFromCamera(out Transform hitTransform), hitTransform);
        }

        if (raycastHitRequested)
        {
            raycastHitRequested = false;
            raycastHitCallback(RaycastFromCamera(out RaycastHit hit), hit);
        }

        // Runs every physics step for the local player, including steps with no pending request.
        ContinuousRaycast();
    }

    private void ContinuousRaycast()
    {
        RaycastFromCamera(out Transform hitTransform);
        if (hitTransform && hitTransform.TryGetComponent<AirshipPart>(out AirshipPart airshipPart))
        {
            // Only on a change of target: the previous part loses the two outline materials and
            // the new part gains them.
            if (airshipPart != focusedAirshipPart)
            {
                if (focusedAirshipPart)
                {

                    for (int i = 0; i < focusedAirshipPart.renderers.Length; i++)
                    {
                        // Each renderer's material list must still end with the two outline
                        // materials added below, because exactly the last two are removed here.
                        List<Material> materials = focusedAirshipPart.renderers[i].materials.ToList();
                        materials.RemoveAt(materials.Count - 1);
                        materials.RemoveAt(materials.Count - 1);
                        focusedAirshipPart.renderers[i].materials = materials.ToArray();
                    }
                }

                focusedAirshipPart = airshipPart;

                for (int i = 0; i < focusedAirshipPart.renderers.Length; i++)
                {
                    List<Material> materials = focusedAirshipPart.renderers[i].materials.ToList();
                    materials.Add(outlineMaskMaterial);
                    materials.Add(outlineFillMaterial);
                    focusedAirshipPart.renderers[i].materials = materials.ToArray();
                }
            }
        }
        else
        {
            if (focusedAirshipPart)
            {

                for (int i = 0; i < focusedAirshipPart.renderers.Length; i++)
                {
                    List<Material> materials = focusedAirshipPart.renderers[i].materials.ToList();
                    materials.RemoveAt(materials.Count - 1);
                    materials.RemoveAt(materials.Count - 1);
                    focusedAirshipPart.renderers[i].materials = materials.ToArray();
                }
                focusedAirshipPart = null;
            }
        }

        IInteractInfo newInteractInfo = null;

        // The TryGetComponent lookup only runs when nothing is held or inspected; otherwise
        // newInteractInfo stays null and the branches below treat the target as having no info.
        if (hitTransform && currentCollectable == null && currentInspectable == null && hitTransform.TryGetComponent<IInteractInfo>(out newInteractInfo) && newInteractInfo != currentInteractInfo)
        {
            interactInfoActive = true;
            interactionTitleBKG.gameObject.SetActive(true);
            interactionDetailBKG.gameObject.SetActive(true);

            currentInteractInfo = newInteractInfo;
            interactionTitleText.text = currentInteractInfo.GetTitleText();
            interactionTextLeft.text = currentInteractInfo.GetTextLeft();
            interactionTextRight.text = currentInteractInfo.GetTextRight();

            interactInfoHeight = 90 + ((currentInteractInfo.GetTextLines() - 1) * 65);
        }
        else if (currentCollectable == null && newInteractInfo != null)
        {
            interactionTitleOutline.sizeDelta = Vector2.Lerp(interactionTitleOutline.sizeDelta, new Vector2(interactTitleWidth, 90), interactInfoSpeed * Time.deltaTime);
            interactionTitleBKG.sizeDelta = interactionTitleOutline.sizeDelta;
            interactionInfoTitleOutline.thickness = Mathf.Lerp(interactionInfoTitleOutline.thickness, interactOutlineThickness, interactInfoSpeed * Time.deltaTime);

            interactionDetailOutline.sizeDelta = Vector2.Lerp(interactionDetailOutline.sizeDelta, new Vector2(interactDetailWidth, interactInfoHeight), interactInfoSpeed * Time.deltaTime);
            interactionDetailBKG.sizeDelta = interactionDetailOutline.sizeDelta;
            interactionInfoDetailOutline.thickness = interactionInfoTitleOutline.thickness;
        }
        else if ((currentCollectable == null) && interactInfoActive && newInteractInfo == null)
        {
            currentInteractInfo = null;
            // Collapses both panels toward width -1 and thins the outlines toward 1; they are
            // hidden once both widths drop below zero.
            interactionTitleOutline.sizeDelta = new Vector2(Mathf.Lerp(interactionTitleOutline.rect.width, -1, interactInfoSpeed * Time.deltaTime), interactionTitleOutline.rect.height);
            interactionTitleBKG.sizeDelta = interactionTitleOutline.sizeDelta;
            interactionInfoTitleOutline.thickness = Mathf.Lerp(interactionInfoTitleOutline.thickness, 1, interactInfoSpeed * Time.deltaTime);

            interactionDetailOutline.sizeDelta = new Vector2(Mathf.Lerp(interactionDetailOutline.rect.width, -1, interactInfoSpeed * Time.deltaTime), interactionDetailOutline.rect.height);
            interactionDetailBKG.sizeDelta = interactionDetailOutline.sizeDelta;
            interactionInfoDetailOutline.thickness = interactionInfoTitleOutline.thickness;

            if (interactionTitleOutline.sizeDelta.x < 0 && interactionDetailOutline.sizeDelta.x < 0)
            {
                interactInfoActive = false;
                interactionTitleBKG.gameObject.SetActive(false);
                interactionDetailBKG.gameObject.SetActive(false);
            }
        }
        else if (interactInfoActive && currentCollectable != null)
        {
            interactionTitleOutline.sizeDelta = new Vector2(Mathf.Lerp(interactionTitleOutline.rect.width, -1, interactInfoSpeed * Time.deltaTime), interactionTitleOutline.rect.height);
            interactionTitleBKG.sizeDelta = interactionTitleOutline.sizeDelta;
            interactionInfoTitleOutline.thickness = Mathf.Lerp(interactionInfoTitleOutline.thickness, 0, interactInfoSpeed * Time.deltaTime);

            interactionDetailOutline.sizeDelta = Vector2.Lerp(interactionDetailOutline.sizeDelta, new Vector2(interactDetailWidth, interactInfoHeight), interactInfoSpeed * Time.deltaTime);
            interactionDetailBKG.sizeDelta = interactionDetailOutline.sizeDelta;
            interactionInfoDetailOutline.thickness = Mathf.Lerp(interactionInfoDetailOutline.thickness, interactOutlineThickness, interactInfoSpeed * Time.deltaTime);
        }
    }

    public bool RaycastFromCamera(out Transform hitTransform)
    {
        // Reach is interactDistance plus the player-to-camera gap, so it is counted from the
        // player whatever the zoom; with the camera 6 units away the ray is 16 long.
        if (Physics.Raycast(CrosshairRay(), out RaycastHit hit, interactDistance + Vector3.Distance(playerMovement.transform.position, cameraTransform.position), raycastLayerMask))
        {
            hitTransform = hit.collider.transform;
            return true;
        }

        hitTransform = null;
        return false;
    }

    public bool RaycastFromCamera(out RaycastHit hit)
    {
        return Physics.Raycast(CrosshairRay(), out hit, interactDistance + Vector3.Distance(playerMovement.transform.position, cameraTransform.position), raycastLayerMask);
    }

    private Ray CrosshairRay()
    {
        Ray ray;
        if (customRaycastPosition)
        {
            // Uses the crosshair's position as the screen point, and shifts the origin by the same
            // offset used for the centre ray.
            ray = playerLook.camera.ScreenPointToRay(crosshair.position);
            ray.origin += playerVelocity;
        }
        else
        {
            // With the crosshair centred, the ray goes straight ahead from the camera.
            ray = new(cameraTransform.position + playerVelocity, cameraTransform.forward);
        }

        return ray;
    }
}
