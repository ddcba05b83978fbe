/*
 * Holds every tunable of the character's movement, jumping, sliding, capsule and camera as public
 * fields with defaults and no logic of its own. The example host writes these fields by
 * reflection, reading enum member names, single floats or x,y,z vectors.
 */
using UnityEngine;

namespace DALLEVIA
{
    // Settings shared by the controller, its input reader and its camera rig.
    [CreateAssetMenu(fileName = "ControllerConfig", menuName = "DALLEVIA/Controller Config")]
    public class ControllerConfig : ScriptableObject
    {
        // Movement
        public WalkBackMethod walkBackwards = WalkBackMethod.Enabled;
        public float baseSpeed = 4f;
        public float backwardsSpeed = 2f;
        public float strafeSpeed = 3f;
        public StrafeKeys strafeKeys = StrafeKeys.Enabled;
        public StrafeMouse strafeMouse = StrafeMouse.RightMouseDownAndMovementKeys;
        public RotateKeys rotateKeys = RotateKeys.Enabled;
        /// <summary>
        /// The default of 10 gives 100 degrees per second.
        /// </summary>
        public float rotateSpeed = 10f; // Times 10 degrees per second.
        public RunMethod running = RunMethod.Toggle;
        public float runSpeed = 7f;
        public AutoRun autoRun = AutoRun.Enabled;
        public CrouchMethod crouching = CrouchMethod.Enabled;
        public float crouchSpeed = 1.5f;
        /// <summary>
        /// With these defaults the capsule's bottom, centre.y minus half the height, stays at 0
        /// both crouched (0.5-0.5) and standing (1-1), so crouching shrinks the capsule from the
        /// top. Changing one value of a pair without the other lifts or sinks that bottom.
        /// </summary>
        public float crouchHeight = 1f;
        public Vector3 crouchCenter = new Vector3(0f, 0.5f, 0f);

        // Jumping & Falling
        public JumpMethod jump = JumpMethod.Enabled;
        public CrouchJump crouchJump = CrouchJump.Enabled;
        public float maxJumpHeight = 1f;
        public float maxJumpTime = 0.8f;
        public float fallMultipler = 2f;
        public float gravity = -2f; // While grounded.

        // Sliding
        public SlidingMethod sliding = SlidingMethod.Enabled;
        public SlideJump slideJump = SlideJump.Enabled;
        /// <summary>
        /// The default gives 0.05 × 50 = 2.5 on a 50-degree slope.
        /// </summary>
        public float slideSpeed = 0.05f; // Times the slope angle.
        public float maxSlopeAngle = 45f;

        // Character Controller
        public float ccHeight = 2f;
        public float ccRadius = 0.5f;
        public Vector3 ccCenter = new Vector3(0f, 1f, 0f);
        public float stepOffset = 0.3f;
        public PlatformMethod moveWithPlatforms = PlatformMethod.Enabled;

        // Camera
        public RotateMouse rotateMouse = RotateMouse.RightMouseButtonDown;
        public float rotateMouseSpeedX = 10f;
        public float rotateMouseSpeedY = 2f;
        public float topCameraClamp = 70f;
        public float bottomCameraClamp = -30f;
        public RotateCameraAround cameraRotateAround = RotateCameraAround.LeftMouseButtonDown;
        public float rotateAroundSpeed = 2f;
        public CameraSnapping cameraSnapping = CameraSnapping.Always;
        public float snapSpeed = 5f;
        public ZoomMethod zoom = ZoomMethod.Enabled;
        public float zoomSensitivity = 1f;
        public float zoomDampining = 5f;
        public float minZoom = 2f;
        public float maxZoom = 8f;
        public FadeCharacter fadeWhenTooClose = FadeCharacter.PlayerOnly;
        public float fadeDistance = 1f;
        public Vector3 cameraPositionOffset = new Vector3(0.5f, 0.2f, 0f);
        public HideMouseCursor hideCursor = HideMouseCursor.Never;
        public CursorMovement cursorMovement = CursorMovement.None;
        public CrosshairIcon crosshair = CrosshairIcon.Enabled;
    }
}
