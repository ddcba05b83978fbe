/*
 * Moves a CharacterController-driven character every frame. It reads axes and button flags from a
 * sibling ModularInputController and tuning values from a ControllerConfig. Update runs a fixed
 * sequence: reapply collider settings, recompute jump physics, probe ground and ceiling with
 * casts, resize for crouch and update the falling state. Only while grounded does it rebuild
 * horizontal velocity and add slope sliding and the jump impulse; it then moves and integrates
 * gravity into playerMovement.y for the next frame. The input component writes isRunning,
 * isAutorun and isCrouching here through public fields and the toggle methods.
 */
using UnityEngine;


namespace DALLEVIA
{
    public class ModularController : MonoBehaviour
    {
        /// <summary>
        /// Both references are fetched in Awake from the same GameObject; Update assumes they and
        /// config are present.
        /// </summary>
        CharacterController cc;
        ModularInputController controls;

        public ControllerConfig config;
        /// <summary>
        /// World-space velocity in units per second. The y component carries over between frames so
        /// gravity accumulates, and x/z keep their last grounded values while airborne.
        /// </summary>
        public Vector3 playerMovement;

        Vector3 origCCCenter;
        float origCCHeight;
        public Transform groundObject;

        float resultingSpeed = 0;
        /// <summary>
        /// Derived every frame by SetJumpVariables from config, so inspector edits to jump height
        /// or time apply immediately.
        /// </summary>
        float gravity;
        float initialJumpVelocity;

        public bool onGround = false;
        public bool canJump = false;
        public bool isAutorun = false;
        public bool isRunning = false;
        public bool isJumping = false;
        public bool isCrouching = false;
        public bool isFalling = false;
        public bool isSliding = false;

        public bool headCollision = false;

        void Awake()
        {
            cc = GetComponent<CharacterController>();
            controls = GetComponent<ModularInputController>();
        }

        public void Update()
        {
            CCSettings();
            SetJumpVariables();
            GroundCheckHelper();
            HeadCheckHelper();
            HandleCrouching();
            HandleFalling();

            // isGrounded reflects the result of the previous frame's Move call.
            if (cc.isGrounded)
            {
                isFalling = false;
                playerMovement.z = controls.vertical;
                playerMovement.x = controls.newHorizontal;

                // Rotates local input into world space; the old vertical velocity in y is rotated
                // too, which leaves it unchanged while the transform is only yawed.
                playerMovement = transform.TransformDirection(playerMovement);

                // First match wins: backwards beats crouch, crouch beats strafe, strafe beats run.
                // Crouching while holding back therefore uses backwardsSpeed.
                if (controls.vertical < 0) // Calculate from input (includes autorun/fire1&2 combo logic).
                {
                    resultingSpeed = config.backwardsSpeed;
                }
                else if (isCrouching)
                {
                    resultingSpeed = config.crouchSpeed;
                }
                else if (controls.newHorizontal != 0)
                {
                    resultingSpeed = config.strafeSpeed;
                }
                else if (isRunning)
                {
                    resultingSpeed = config.runSpeed;
                }
                else
                {
                    resultingSpeed = config.baseSpeed;
                }

                // Diagonal input is slowed by 10%, e.g. a strafeSpeed of 5 becomes 4.5.
                if (controls.newHorizontal != 0 && controls.vertical != 0)
                {
                    resultingSpeed = resultingSpeed * 0.9f;
                }

                // Apply movement.
                playerMovement = new Vector3(playerMovement.x * resultingSpeed, playerMovement.y, playerMovement.z * resultingSpeed);

                // Sliding is added after the speed scaling so slide velocity is not multiplied by
                // it, and jumping runs last so its y impulse is not overwritten in this frame.
                ApplySliding();
                HandleJumping();
            }
            else
            {
                // Airborne, the character is detached from any platform; GroundCheckHelper may set
                // groundObject again next frame.
                groundObject = null;
                transform.SetParent(null);
            }
            // Gravity is applied after Move, so the new vertical velocity takes effect on the next
            // frame.
            cc.Move(playerMovement * Time.deltaTime);
            HandleGravity();
        }

        public void ToggleRun()
        {
            isRunning = !isRunning;
        }

        public void ToggleAutoRun()
        {
            isAutorun = !isAutorun;
        }

        public void CancelAutoRun()
        {
            isAutorun = false;
        }

        /// <summary>
        /// Treats the apex as half of maxJumpTime: g = -2h/t² and v0 = 2h/t. With maxJumpHeight 2
        /// and maxJumpTime 1, t is 0.5, gravity -16 and initialJumpVelocity 8, and 8²/(2·16) gives
        /// back the height 2. maxJumpTime must be positive.
        /// </summary>
        void SetJumpVariables()
        {
            float timeToApex = config.maxJumpTime / 2;
            gravity = (-2 * config.maxJumpHeight) / Mathf.Pow(timeToApex, 2);
            initialJumpVelocity = (2 * config.maxJumpHeight) / timeToApex;
        }

        /// <summary>
        /// Rerun every frame so config changes reach the collider live; skin width stays at 10% of
        /// the radius.
        /// </summary>
        void CCSettings()
        {
            // Drawn from predefined config and updated in realtime.
            cc.slopeLimit = config.maxSlopeAngle;
            cc.stepOffset = config.stepOffset;
            cc.radius = config.ccRadius;
            cc.skinWidth = cc.radius * 0.1f;
        }

        void HandleCrouching()
        {
            if (isCrouching) // Crouching pressed.
            {
                cc.height = config.crouchHeight;
                cc.center = config.crouchCenter;
                return;
            }

            cc.height = config.ccHeight;
            cc.center = config.ccCenter;
        }

        /// <summary>
        /// Only called from the grounded branch. A jump needs canJump to have been set on an
        /// earlier frame while the button was up, so holding jump never repeats it; while held
        /// after landing, the second branch clears isJumping and later frames fall to the return
        /// below.
        /// </summary>
        void HandleJumping()
        {
            if (config.jump == JumpMethod.Enabled)
            {
                if (!isJumping && canJump && controls.isJumpPressed)
                {
                    canJump = false;
                    isJumping = true;
                    isCrouching = false;
                    playerMovement.y = initialJumpVelocity;
                }
                else if (controls.isJumpPressed && isJumping)
                {
                    isJumping = false;
                    return;
                }
                else
                {
                    // Crouch-jumping is allowed only when it is enabled and nothing is overhead.
                    if (isCrouching)
                    {
                        if (config.crouchJump == CrouchJump.Enabled && !headCollision)
                        {
                            canJump = true;
                            return;
                        }
                        canJump = false;
                    }
                    else if (isSliding)
                    {
                        // isJumping is cleared first, so the check below depends only on the
                        // button being released.
                        isJumping = false;
                        if (config.slideJump != SlideJump.Disabled)
                        {
                            if (!isJumping && !controls.isJumpPressed)
                            {
                                canJump = true;
                            }
                        }
                        else
                        {
                            canJump = false;
                        }
                    }
                    else if (!controls.isJumpPressed)
                    {
                        isJumping = false;
                        canJump = true;
                    }
                    else
                    {
                        return;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Reads the y velocity left by last frame's HandleGravity. The third branch marks rising
        /// with jump released as falling, so releasing jump early switches to the stronger fall
        /// gravity and shortens the jump.
        /// </summary>
        void HandleFalling()
        {
            if (playerMovement.y < 0 && !onGround)
            {
                isFalling = true;
                isJumping = false;
            }
            else if (playerMovement.y < 0 && onGround && !isSliding)
            {
                isFalling = false;
            }
            else if (!controls.isJumpPressed)
            {
                isFalling = true;
            }

            // Hitting a ceiling while rising cancels the upward velocity.
            if (playerMovement.y > 0 && headCollision) // Rolling back down if jumped with head collision.
            {
                playerMovement.y = 0;
            }
        }

        void HandleGravity()
        {
            // Grounded, y is reset to a constant each frame rather than accumulated.
            if (cc.isGrounded)
            {
                playerMovement.y = config.gravity;
            }
            else if (isFalling)
            {
                // Falling uses fallMultipler and is capped at -20. With gravity -16, fallMultipler
                // 2 and deltaTime 0.02, y drops by 0.64 per frame.
                float newYVelocity = playerMovement.y + gravity * config.fallMultipler * Time.deltaTime;
                playerMovement.y = Mathf.Max(newYVelocity, -20.0f);
                isCrouching = false;
            }
            else
            {
                float newYVelocity = playerMovement.y + gravity * Time.deltaTime;
                playerMovement.y = Mathf.Max(newYVelocity, -20.0f);
            }
        }

        void ApplySliding()
        {
            // The ray runs 1.5 units down from the transform position; if it misses, isSliding
            // keeps its previous value.
            RaycastHit hitInfo;
            if (config.sliding != SlidingMethod.Disabled && Physics.Raycast(transform.position, Vector3.down, out hitInfo, 1.5f))
            {
                Vector3 normal = hitInfo.normal;
                float slopeAngle = Vector3.Angle(normal, Vector3.up); // 90 for vertical walls, 45 for angles.
                // Negating y and then OrthoNormalizing against the normal leaves a unit vector
                // along the surface pointing downhill.
                Vector3 slideDirection = new Vector3(normal.x, -normal.y, normal.z);

                Vector3.OrthoNormalize(ref normal, ref slideDirection);

                if (slopeAngle > config.maxSlopeAngle) // Angle has to be greater than the slopeLimit or it wont slide.
                {
                    isSliding = true;
                    // Speed scales with the angle in degrees: slideSpeed 0.1 on a 60° slope adds 6
                    // times the direction component.
                    playerMovement.x += config.slideSpeed * slopeAngle * slideDirection.x; // We use slopeAngle for both so that sliding down a 90 angle
                    playerMovement.z += config.slideSpeed * slopeAngle * slideDirection.z; // applies a 90 value as well so movement isn't weird.
                    isCrouching = false;
                }
                else
                {
                    isSliding = false;
                }
            }
        }

        /// <summary>
        /// Casts a sphere of the collider radius 1.5 units down from the collider center, so
        /// onGround can differ from cc.isGrounded. The platform parenting that follows depends on
        /// the hit it stores.
        /// </summary>
        void GroundCheckHelper() // Sphere cast facing down.
        {
            RaycastHit hit;
            if (Physics.SphereCast(transform.position + cc.center, cc.radius, -transform.up, out hit, 1.5f))
            {
                onGround = true;
                groundObject = hit.transform;
            }
            else
            {
                onGround = false;
                groundObject = null;
            }

            HandleMovingPlatform();
        }

        void HeadCheckHelper() // Ray cast facing up, as high as the standing character.
        {
            // Always uses the standing height, so a crouched character under a low ceiling reports
            // a collision.
            headCollision = Physics.Raycast(transform.position, transform.up, out _, config.ccHeight);
        }

        void HandleMovingPlatform()
        {
            // When this is disabled, parenting is left untouched here, but Update still unparents
            // while airborne.
            if (config.moveWithPlatforms == PlatformMethod.Enabled)
            {
                if (groundObject != null && groundObject.GetComponent<Rigidbody>() != null && groundObject.GetComponent<Rigidbody>().isKinematic)
                {
                    transform.SetParent(groundObject); // FPS Controller becomes child of moving platform so it moves with it.
                }
                else
                {
                    transform.SetParent(null); // If ground isnt kinematic (dynamic/players/etc), set parent to null (impulse instead).
                }
            }
        }
    }
}
