/*
 * Collects player input either by polling the legacy Input Manager each frame or through callbacks
 * from a generated action wrapper. Both paths write the same public fields. Update turns them into
 * the vertical and newHorizontal axes that ModularController reads, along with its run, autorun
 * and crouch state. Update snaps forward input to -1, 0 or 1, resolves autorun, key rotation, key
 * strafing and mouse strafing, then applies the run and crouch modes. The release flags
 * isAutorunUp, isRunUp and isCrouchUp are reset after use, so each release acts once. The action
 * wrapper is created in Awake only when input is NewInput.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace DALLEVIA
{
    public enum PlayerInputSystem
    {
        Legacy = 0, 
        NewInput = 1, 
    }

    public class ModularInputController : MonoBehaviour
    {
        /// <summary>
        /// Generated action wrapper with a Character map; it exists only when input was NewInput at
        /// Awake.
        /// </summary>
        PlayerInput playerInput;
        ModularController controller;

        public PlayerInputSystem input;

        /// <summary>
        /// x holds left/right and z holds forward/back input; y is unused.
        /// </summary>
        public Vector3 currentMovement;
        public float strafeMovement;
        public bool isStrafePressed;
        public bool isMovementPressed;
        public bool isFire1Down;
        public bool isFire1Pressed;
        public bool isFire1Up;
        public bool isFire2Down;
        public bool isFire2Pressed;
        public bool isFire2Up;
        public bool isAutorunUp;
        public bool isJumpPressed;
        public bool isRunPressed;
        public bool isRunUp;
        public bool isCrouchUp;

        /// <summary>
        /// Outputs consumed by ModularController each frame.
        /// </summary>
        public float vertical;
        public float newHorizontal;

        public float scrollDelta;
        public Vector2 currentMouse;

        void Awake()
        {
            controller = GetComponent<ModularController>();    
            if (input == PlayerInputSystem.NewInput)
            {
                // Created before OnEnable runs, which then enables the Character map.
                playerInput = new PlayerInput();
                RegisterNewInputEvents();
            }
        }

        void Update()
        {
            if (input == PlayerInputSystem.Legacy)
            {
                UpdateLegacyInputs();
            }

            // Input & Movement handling.

            vertical = currentMovement.z;

            // Holding both fire buttons, or an active autorun, forces forward unless rotateMouse
            // is MouseMovement. In that case the raw value set above is kept and the
            // walk-backwards filter is skipped.
            if ((isFire1Pressed && isFire2Pressed) || controller.isAutorun == true) // autorun
            {
                if (controller.config.rotateMouse != RotateMouse.MouseMovement)
                {
                    vertical = 1;
                }
            }
            else if (controller.config.walkBackwards == WalkBackMethod.Enabled)
            {
                vertical = currentMovement.z;
            }
            else if (controller.config.walkBackwards == WalkBackMethod.Disabled)
            {
                // With backwards walking disabled, negative input becomes 0.
                if (currentMovement.z > 0)
                {
                    vertical = currentMovement.z;
                }
                else
                {
                    vertical = 0;
                }
            }

            // Only the sign survives: an analog 0.3 becomes 1 and -0.3 becomes -1.
            if (vertical > 0)
            {
                vertical = 1;
            }
            else if (vertical < 0)
            {
                vertical = -1;
            }
            else
            {
                vertical = 0;
            }

            // Toggles on release; the flag is cleared so one release gives one toggle.
            if (controller.config.autoRun != AutoRun.Disabled && isAutorunUp)
            {
                controller.ToggleAutoRun();
                isAutorunUp = false;
            }

            // Runs after the toggle, so releasing autorun while holding forward turns it on and
            // then straight off again.
            if (currentMovement.z != 0 || (isFire1Pressed && isFire2Pressed)) // Cancel autorun when moving (+fire1&2 strafing)
            {
                controller.CancelAutoRun();
            }

            float horizontal = currentMovement.x;
            float strafe = strafeMovement;
            newHorizontal = 0;

            if (controller.config.strafeKeys != StrafeKeys.Enabled)
            {
                strafe = 0;
            }

            // With rotate keys, the x axis yaws the character instead of strafing unless fire2 is
            // held. rotateSpeed 10, full input and deltaTime 0.02 turn 10·10·1·0.02 = 2 degrees
            // per frame.
            if (controller.config.rotateKeys == RotateKeys.Enabled)
            {
                horizontal = 0;

                if (!isFire2Pressed && currentMovement.x != 0)
                {
                    transform.Rotate(Vector3.up * controller.config.rotateSpeed * 10 * currentMovement.x * Time.deltaTime);
                }
            }

            // Later sources override earlier ones: strafe axis, then the move x axis, then fire2
            // mouse strafing.
            if (strafe != 0)
            {
                newHorizontal = strafe;
            }
            if (horizontal != 0)
            {
                newHorizontal = horizontal;
            }

            // Works even when rotate keys zeroed horizontal above, because it reads
            // currentMovement.x directly.
            if (controller.config.strafeMouse != StrafeMouse.Disabled && isFire2Pressed && currentMovement.x != 0)
            {
                newHorizontal = currentMovement.x; // Strafe using fire2 mouse movement.
            }

            // Running & Crouching Logic

            if (controller.config.running == RunMethod.HoldButton)
            {
                // HoldButton mirrors the held state every frame, Toggle flips on release, and
                // Disabled leaves isRunning as it is.
                controller.isRunning = isRunPressed;
            }
            else
            {
                if (controller.config.running == RunMethod.Toggle && isRunUp)
                {
                    controller.ToggleRun();
                    isRunUp = false;
                }
            }

            // Toggles crouch on release. Standing up is refused while something is overhead, but
            // the release is still consumed, so another press is needed.
            if (controller.config.crouching == CrouchMethod.Enabled && isCrouchUp)
            {
                if (!controller.isCrouching)
                {
                    controller.isCrouching = true;
                }
                else if (controller.isCrouching && !controller.headCollision)
                {
                    controller.isCrouching = false;
                }
                isCrouchUp = false;
            }
        }

        /// <summary>
        /// Run, Autorun, Crouch and Jump listen only to started and canceled, so their flags change
        /// on press and release.
        /// </summary>
        void RegisterNewInputEvents()
        {
            playerInput.Character.Move.started += OnMovementInput;
            playerInput.Character.Move.canceled += OnMovementInput;
            playerInput.Character.Move.performed += OnMovementInput;
            playerInput.Character.Run.started += OnRunInput;
            playerInput.Character.Run.canceled += OnRunInput; 
            playerInput.Character.Autorun.started += OnAutoRunInput;
            playerInput.Character.Autorun.canceled += OnAutoRunInput; 
            playerInput.Character.Crouch.started += OnCrouchInput;
            playerInput.Character.Crouch.canceled += OnCrouchInput;
            playerInput.Character.Strafe.started += OnStrafeInput;
            playerInput.Character.Strafe.canceled += OnStrafeInput;
            playerInput.Character.Strafe.performed += OnStrafeInput;
            playerInput.Character.Fire1.started += OnFire1Input;
            playerInput.Character.Fire1.performed += OnFire1Input;
            playerInput.Character.Fire1.canceled += OnFire1Input;
            playerInput.Character.Fire2.started += OnFire2Input; 
            playerInput.Character.Fire2.performed += OnFire2Input; 
            playerInput.Character.Fire2.canceled += OnFire2Input;
            playerInput.Character.Jump.started += OnJumpInput;
            playerInput.Character.Jump.canceled += OnJumpInput;
            playerInput.Character.MouseScroll.started += OnMouseScrollInput;
            playerInput.Character.MouseScroll.canceled += OnMouseScrollInput;
            playerInput.Character.MouseScroll.performed += OnMouseScrollInput;
            playerInput.Character.Mouse.started += OnMouseInput;
            playerInput.Character.Mouse.canceled += OnMouseInput;
            playerInput.Character.Mouse.performed += OnMouseInput;
        }

        void OnEnable()
        {
            if (input == PlayerInputSystem.NewInput)
            {
                playerInput.Character.Enable();
            }
        }

        void OnDisable()
        {
            if (input == PlayerInputSystem.NewInput)
            {
                playerInput.Character.Disable();
            }
        }

        /// <summary>
        /// All three phases read the vector; canceled yields zero, so movement stops on release.
        /// </summary>
        void OnMovementInput(InputAction.CallbackContext context)
        {
            currentMovement.x = context.ReadValue<Vector2>().x;
            currentMovement.z = context.ReadValue<Vector2>().y;
            isMovementPressed = currentMovement.x != 0 || currentMovement.z != 0;
        }

        /// <summary>
        /// started clears and canceled sets the flag, so it marks a completed press-and-release.
        /// </summary>
        void OnAutoRunInput(InputAction.CallbackContext context)
        {
            if (context.started)
            {
                isAutorunUp = false;
            }

            if (context.canceled)
            {
                isAutorunUp = true;
            }
        }

        void OnRunInput(InputAction.CallbackContext context)
        {
            isRunPressed = context.ReadValueAsButton();
            if (context.started)
            {
                isRunUp = false;
            }
            if (context.canceled)
            {
                isRunUp = true;
            }
        }

        void OnCrouchInput(InputAction.CallbackContext context)
        {
            if (context.started)
            {
                isCrouchUp = false;
            }
            if (context.canceled)
            {
                isCrouchUp = true;
            }
        }

        /// <summary>
        /// Unlike the legacy path, where Down and Up are true for one frame only, these flags
        /// persist until the next event for the button.
        /// </summary>
        void OnFire1Input(InputAction.CallbackContext context)
        {
            isFire1Pressed = context.ReadValueAsButton(); // Pressed;
            if (context.performed)
            {
                isFire1Down = true; // Down;
                isFire1Up = false; // Up;
            }
            if (context.canceled)
            {
                isFire1Up = true;
                isFire1Down = false;

            }
        }

        void OnFire2Input(InputAction.CallbackContext context)
        {
            isFire2Pressed = context.ReadValueAsButton(); // Pressed;
            if (context.performed)
            {
                isFire2Down = true; // Down;
                isFire2Up = false; // Up;
            }
            if (context.canceled)
            {
                isFire2Up = true;
                isFire2Down = false;
            }
        }

        void OnMouseScrollInput(InputAction.CallbackContext context)
        {
            scrollDelta = context.ReadValue<float>();
        }

        /// <summary>
        /// Scales the delta by 0.05, e.g. 20 becomes 1; the legacy path applies no scaling.
        /// </summary>
        void OnMouseInput(InputAction.CallbackContext context)
        {
            currentMouse = context.ReadValue<Vector2>();
            currentMouse.x = .05f * currentMouse.x;
            currentMouse.y = .05f * currentMouse.y;
        }

        void OnStrafeInput(InputAction.CallbackContext context) // For new Strafe controls:
        {
            strafeMovement = context.ReadValue<float>();

            if (strafeMovement != 0)
            {
                isStrafePressed = true;
            }
            else
            {
                isStrafePressed = false;
            }
        }

        void OnJumpInput(InputAction.CallbackContext context)
        {
            isJumpPressed = context.ReadValueAsButton();
        }

        /// <summary>
        /// Each named axis and button must be defined in the Input Manager. Normalizing turns a
        /// diagonal (1, 1) into about (0.707, 0.707).
        /// </summary>
        void UpdateLegacyInputs()
        {
            // Legacy Input
            currentMovement.x = Input.GetAxisRaw("Horizontal");
            currentMovement.z = Input.GetAxisRaw("Vertical");
            currentMovement = currentMovement.normalized;
            isMovementPressed = currentMovement.x != 0 || currentMovement.z != 0;

            isStrafePressed = Input.GetButton("Strafe");
            strafeMovement = Input.GetAxis("Strafe");

            isFire1Pressed = Input.GetButton("Fire1");
            // GetButtonDown and GetButtonUp are true only on the frame the state changes, so these
            // flags last one frame.
            isFire1Down = Input.GetButtonDown("Fire1");
            isFire1Up = Input.GetButtonUp("Fire1");

            isFire2Pressed = Input.GetButton("Fire2");
            isFire2Down = Input.GetButtonDown("Fire2");
            isFire2Up = Input.GetButtonUp("Fire2");

            isJumpPressed = Input.GetButton("Jump");
            isRunPressed = Input.GetButton("Run");
            isRunUp = Input.GetButtonUp("Run");
            isCrouchUp = Input.GetButtonUp("Crouch");

            isAutorunUp = Input.GetButtonUp("Autorun");

            currentMouse.x = Input.GetAxisRaw("Mouse X");
            currentMouse.y = Input.GetAxisRaw("Mouse Y");
            scrollDelta = Input.GetAxisRaw("Mouse ScrollWheel");
        }

    }
}
