/*
 * Drives a third-person camera for one character through a Cinemachine virtual camera whose body
 * is a 3rd-person follow. Update re-reads the controller's config each frame, applies cursor and
 * camera-offset settings, and turns the character with horizontal mouse input. LateUpdate then
 * measures the camera-to-target distance, applies scroll zoom and close-range hiding, and rotates
 * the CameraTarget pivot to orbit and pitch. Orbit, pitch and snap-back all write CameraTarget's
 * local rotation and share the targetYaw, targetPitch and rotateTargetPitch accumulators.
 * Snap-back aims at the rotation InitialCameraSetup records in Awake.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace DALLEVIA
{
    public class ModularCamera : MonoBehaviour
    {
        /// <summary>
        /// Supplies the per-frame mouse delta, scroll delta and button and movement flags that
        /// every handler reads.
        /// </summary>
        private ModularInputController controls;
        /// <summary>
        /// Replaced from controller.config at the start of every Update, so settings changed at
        /// runtime take effect on the next frame.
        /// </summary>
        private ControllerConfig config;
        private ModularController controller;
        private CharacterController cc;
        /// <summary>
        /// Its CameraDistance is driven by zoom, and its ShoulderOffset is rewritten from config
        /// every frame.
        /// </summary>
        private Cinemachine3rdPersonFollow thirdPersonFollow;
        private CinemachineVirtualCamera virtualCamera;

        public GameObject CameraTarget;
        public GameObject crosshair;

        /// <summary>
        /// CameraTarget's local rotation captured by InitialCameraSetup; SnapCameraBack slerps
        /// toward it.
        /// </summary>
        private Quaternion originalRotation;
        private Quaternion currentRotation;

        /// <summary>
        /// Compared against the squared mouse delta, so input is ignored below a magnitude of about
        /// 0.22.
        /// </summary>
        private const float _threshold = 0.05f;

        /// <summary>
        /// Renderers switched to shadows-only while the camera is close, kept so they can be set
        /// back to casting normally once it moves away.
        /// </summary>
        private List<MeshRenderer> mrs = new List<MeshRenderer>();
        private List<SkinnedMeshRenderer> smrs = new List<SkinnedMeshRenderer>();

        /// <summary>
        /// Orbit angles in degrees, accumulated while the left button is held. rotateTargetPitch is
        /// the separate pitch used by mouse-look.
        /// </summary>
        private float targetYaw;
        private float targetPitch;
        private float rotateTargetPitch;

        private float camDistance;
        private float currentZoom;

        /// <summary>
        /// Becomes true once snap-back has reached originalRotation, and stays true until the next
        /// orbit drag.
        /// </summary>
        private bool snappedBack;
        private bool rotationMatch;

        private void Awake()
        {
            controls = GetComponent<ModularInputController>();
            controller = GetComponent<ModularController>();
            config = controller.config;
            cc = GetComponent<CharacterController>();
            // Both lookups assume a child CinemachineVirtualCamera exists and carries a 3rd-person
            // follow component.
            thirdPersonFollow = GetComponentInChildren<CinemachineVirtualCamera>().GetCinemachineComponent<Cinemachine3rdPersonFollow>();
            virtualCamera = GetComponentInChildren<CinemachineVirtualCamera>();

            // Must run after virtualCamera is assigned, because it sets Follow on it.
            InitialCameraSetup();
        }

        private void Update()
        {
            config = controller.config;
            // Sampled before LateUpdate rotates the target, so rotationMatch reflects the previous
            // frame's final rotation.
            currentRotation = CameraTarget.transform.localRotation;
            CursorSettings();
            UpdateCameraSettings();
            HandleCharacterRotation();

            // Unity's Quaternion == is an approximate comparison, so a slerp that nears the
            // original rotation still counts as a match.
            if (currentRotation == originalRotation) { rotationMatch = true; }
            else { rotationMatch = false; }
        }

        private void LateUpdate()
        {
            // Need camera distance for fading
            camDistance = Vector3.Distance(Camera.main.transform.position, CameraTarget.transform.position);

            // Zoom camera in/out
            HandleCameraZoom();

            // Rotate camera around player
            HandleCameraRotateAround();

            // Rotate camera independent of the character
            HandleCameraRotation();
        }

        /// <summary>
        /// Each call moves a fraction snapSpeed*deltaTime of the way back and drops any roll. With
        /// a snapSpeed of 5 at 60 fps, that is about 8% per frame. Once Update reports a match,
        /// snappedBack stops further calls from moving the target.
        /// </summary>
        private void SnapCameraBack()
        {
            if (!snappedBack)
            {
                Quaternion cameraTargetRot = Quaternion.Euler(CameraTarget.transform.localEulerAngles.x, CameraTarget.transform.localEulerAngles.y, 0f);
                CameraTarget.transform.localRotation = Quaternion.Slerp(cameraTargetRot, originalRotation, config.snapSpeed * Time.deltaTime);
            }
            if (rotationMatch)
            {
                snappedBack = true;
            }
        }

        #region Zoom and Fading
        private void HandleCameraZoom()
        {
            if (config.zoom == ZoomMethod.Enabled)
            {
                float scroll = controls.scrollDelta;

                // Scrolling up shortens the distance. For example, a zoom of 4 with a sensitivity
                // of 1 becomes 3, and is then clamped to the min/max range.
                if (scroll > 0.0f) { currentZoom -= config.zoomSensitivity; scroll = 0.0f; }
                if (scroll < 0.0f) { currentZoom += config.zoomSensitivity; scroll = 0.0f; }

                currentZoom = Mathf.Clamp(currentZoom, config.minZoom, config.maxZoom);
                // Eases toward currentZoom by a fraction zoomDampining*deltaTime each frame,
                // rather than jumping to it.
                thirdPersonFollow.CameraDistance = Mathf.Lerp(thirdPersonFollow.CameraDistance, currentZoom, config.zoomDampining * Time.deltaTime);
            }

            HandleFading();
        }

        private void HandleFading()
        {
            if (config.fadeWhenTooClose != FadeCharacter.Disabled)
            {
                if (camDistance < config.fadeDistance)
                {
                    // These overloads refill the lists with the current child renderers each frame
                    // the camera is inside fadeDistance.
                    GetComponentsInChildren<MeshRenderer>(mrs);
                    GetComponentsInChildren<SkinnedMeshRenderer>(smrs);
                    // Skinned meshes are hidden for every non-Disabled fade mode. Plain mesh
                    // renderers are hidden only in PlayerAndWeapons mode.
                    foreach (var smr in smrs)
                    {
                        smr.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                    }
                    if (config.fadeWhenTooClose == FadeCharacter.PlayerAndWeapons)
                    {
                        foreach (var mr in mrs)
                        {
                            mr.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                        }
                    }
                }
                else
                {
                    // Restores only the renderers collected while the camera was close, then
                    // empties the lists so the next approach collects them again.
                    foreach (var mr in mrs)
                    {
                        mr.shadowCastingMode = ShadowCastingMode.On;
                    }
                    foreach (var smr in smrs)
                    {
                        smr.shadowCastingMode = ShadowCastingMode.On;
                    }
                    mrs.Clear();
                    smrs.Clear();
                }
            }
        }
        #endregion

        #region Rotate Around Player
        private void HandleCameraRotateAround()
        {
            // When camera is rotating
            if (config.cameraRotateAround == RotateCameraAround.LeftMouseButtonDown)
            {
                if (controls.isFire1Pressed)
                {
                    // Starting a drag clears the snap state and the mouse-look pitch, so the orbit
                    // is not mixed with an earlier pitch.
                    snappedBack = false;
                    rotateTargetPitch = 0;
                    if (controls.currentMouse.sqrMagnitude >= _threshold)
                    {
                        targetYaw += controls.currentMouse.x * config.rotateAroundSpeed;
                        // Pitch turns at half the yaw speed. Subtracting makes upward mouse
                        // movement tilt the view upward.
                        targetPitch -= controls.currentMouse.y * (config.rotateAroundSpeed * 0.5f);
                    }

                    // The float limits make this clamp a no-op, so only the single ±360 wrap
                    // applies. For example, 365 becomes 5.
                    targetYaw = ClampAngle(targetYaw, float.MinValue, float.MaxValue);
                    targetPitch = ClampAngle(targetPitch, config.bottomCameraClamp, config.topCameraClamp);

                    Quaternion targetRotation = Quaternion.Euler(targetPitch, targetYaw, 0.0f);
                    CameraTarget.transform.localRotation = Quaternion.Slerp(CameraTarget.transform.localRotation, targetRotation, Time.deltaTime * 10f);
                }

                // Snap the camera back to its original rotation when not rotating
                else if (config.cameraSnapping == CameraSnapping.Always)
                {
                    SnapCameraBack();
                    // The accumulators are zeroed while returning, so the next drag starts from
                    // the original angle rather than from the old orbit.
                    if (!snappedBack) { targetPitch = 0; targetYaw = 0; rotateTargetPitch = 0; }
                }
                else if (config.cameraSnapping == CameraSnapping.OnMovementInput)
                {
                    if (controls.isMovementPressed || controls.isStrafePressed)
                    {
                        SnapCameraBack();
                        if (!snappedBack) { targetPitch = 0; targetYaw = 0; rotateTargetPitch = 0; }
                    }
                }

                if (controls.isFire2Pressed) // Fire2 is rmb on the mouse
                {
                    // In MouseMovement mode the right button does not trigger a snap, since pitch
                    // is then always under mouse control.
                    if (config.rotateMouse != RotateMouse.MouseMovement)
                    {
                        SnapCameraBack();
                        if (!snappedBack) { targetPitch = 0; targetYaw = 0; rotateTargetPitch = 0; }
                    }
                }
            }
        }
        #endregion

        #region Rotate Camera Up/Down
        private void HandleCameraRotation()
        {
            if (config.rotateMouse == RotateMouse.RightMouseButtonDown)
            {
                if (controls.isFire2Pressed)
                {
                    if (controls.currentMouse.sqrMagnitude >= _threshold)
                    {
                        // Only the vertical mouse delta is used here. The horizontal delta turns
                        // the character body in HandleCharacterRotation.
                        rotateTargetPitch -= controls.currentMouse.y * config.rotateMouseSpeedY;
                    }

                    rotateTargetPitch = ClampAngle(rotateTargetPitch, config.bottomCameraClamp, config.topCameraClamp);

                    Quaternion targetRotation = Quaternion.Euler(rotateTargetPitch, 0.0f, 0.0f);
                    // Targets a rotation with zero yaw, so holding the right button also eases any
                    // leftover orbit yaw back toward zero.
                    CameraTarget.transform.localRotation = Quaternion.Slerp(CameraTarget.transform.localRotation, targetRotation, Time.deltaTime * 10f);
                }
            }
            if (config.rotateMouse == RotateMouse.MouseMovement)
            {
                if (controls.currentMouse.sqrMagnitude >= _threshold)
                {
                    rotateTargetPitch -= controls.currentMouse.y * config.rotateMouseSpeedY;
                }

                rotateTargetPitch = ClampAngle(rotateTargetPitch, config.bottomCameraClamp, config.topCameraClamp);

                Quaternion targetRotation = Quaternion.Euler(rotateTargetPitch, 0.0f, 0.0f);
                CameraTarget.transform.localRotation = Quaternion.Slerp(CameraTarget.transform.localRotation, targetRotation, Time.deltaTime * 10f);
            }
        }
        #endregion

        #region Rotate player yaw
        private void HandleCharacterRotation() //Rotate player around Y axis with the mouse
        {
            if (config.rotateMouse == RotateMouse.RightMouseButtonDown && controls.isFire2Pressed)
            {
                if (controls.currentMouse.sqrMagnitude >= _threshold)
                {
                    // Rotates about the character's local up axis by
                    // rotateMouseSpeedX*10*mouse.x*deltaTime degrees. For example, speed 1,
                    // mouse.x 2 and deltaTime 0.02 give 0.4°.
                    transform.Rotate(Vector3.up * config.rotateMouseSpeedX * 10f * controls.currentMouse.x * Time.deltaTime);
                }
            }
            if (config.rotateMouse == RotateMouse.MouseMovement && controls.currentMouse.sqrMagnitude >= _threshold)
            {
                transform.Rotate(Vector3.up * config.rotateMouseSpeedX * 10f * controls.currentMouse.x * Time.deltaTime);
            }
        }
        #endregion

        /// <summary>
        /// Sets the virtual camera to follow CameraTarget and records its starting local rotation
        /// as the snap-back goal.
        /// </summary>
        public void InitialCameraSetup()
        {
            virtualCamera.Follow = CameraTarget.transform;
            originalRotation = CameraTarget.transform.localRotation;
        }

        public void UpdateCameraSettings()
        {
            // Show the crosshair if enabled, else hide it
            if (config.crosshair != CrosshairIcon.Disabled)
            {
                crosshair.SetActive(true);
            }
            else
            {
                crosshair.SetActive(false);
            }

            if (config.zoom == ZoomMethod.Disabled)
            {
                // With zoom disabled the camera sits at zero distance on the pivot, and
                // currentZoom is reset so later zooming starts from zero.
                thirdPersonFollow.CameraDistance = 0f;
                currentZoom = 0f;
            }

            // Tweaking the offset
            thirdPersonFollow.ShoulderOffset = config.cameraPositionOffset;
            // Adjustments required for vertical movement of the camera.
            CameraTarget.transform.localPosition = new Vector3(CameraTarget.transform.localPosition.x, (cc.height * 0.8f) + config.cameraPositionOffset.y, config.cameraPositionOffset.z + -0.15f);
        }

        public void CursorSettings()
        {
            // The order of these checks matters. A button-specific mode whose button is held hides
            // the cursor first. Otherwise the combined OnLeft/OnRight branch below shows it.
            if (config.hideCursor == HideMouseCursor.Always)
            {
                Cursor.visible = false;
            }
            else if (config.hideCursor == HideMouseCursor.Never)
            {
                Cursor.visible = true;
            }
            else if (config.hideCursor == HideMouseCursor.OnLeftMouseDown && controls.isFire1Pressed)
            {
                Cursor.visible = false;
            }
            else if (config.hideCursor == HideMouseCursor.OnRightMouseDown && controls.isFire2Pressed)
            {
                Cursor.visible = false;
            }
            else if (config.hideCursor == HideMouseCursor.OnLeftMouseDown || config.hideCursor == HideMouseCursor.OnRightMouseDown)
            {
                Cursor.visible = true;
            }
            else if (config.hideCursor == HideMouseCursor.EitherMouseDown)
            {
                if (controls.isFire1Pressed || controls.isFire2Pressed)
                {
                    Cursor.visible = false;
                }
                else
                {
                    Cursor.visible = true;
                }
            }

            // Any other cursorMovement value leaves the current lock state unchanged.
            if (config.cursorMovement == CursorMovement.Confined)
            {
                Cursor.lockState = CursorLockMode.Confined;
            }
            else if (config.cursorMovement == CursorMovement.Locked)
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
            else if (config.cursorMovement == CursorMovement.None)
            {
                Cursor.lockState = CursorLockMode.None;
            }
        }

        private static float ClampAngle(float lfAngle, float lfMin, float lfMax)
        {
            // Wraps only once. For example, -370 becomes -10 before clamping, but 800 becomes 440
            // and is left to the clamp.
            if (lfAngle < -360f) lfAngle += 360f;
            if (lfAngle > 360f) lfAngle -= 360f;
            return Mathf.Clamp(lfAngle, lfMin, lfMax);
        }
    }
}
