using UnityEngine;

// Configuration

public enum WalkBackMethod { Enabled, Disabled } // Can you walk backwards?
public enum RunMethod { Toggle, HoldButton, Disabled }
public enum CrouchMethod { Enabled, Disabled }
public enum JumpMethod { Enabled, Disabled }
public enum AutoRun { Enabled, Disabled }
public enum CrouchJump { Enabled, Disabled } // Can you jump out of crouch?
public enum SlidingMethod { Enabled, Disabled }
public enum SlideJump { Enabled, Disabled } // Can you jump while sliding?
public enum StrafeKeys { Enabled, Disabled }
public enum RotateKeys { Enabled, Disabled }
public enum RotateMouse { MouseMovement, RightMouseButtonDown, Disabled }
public enum PlatformMethod { Enabled, Disabled } // Should we move with kinematic platforms by being a child of them?
public enum RotateCameraAround { LeftMouseButtonDown, Disabled } // Rotating camera around the model?
public enum HideMouseCursor { Always, OnLeftMouseDown, OnRightMouseDown, EitherMouseDown, Never}
public enum CursorMovement { Confined, Locked, None }

public enum StrafeMouse { RightMouseDownAndMovementKeys, Disabled } // Can you strafe using the mouse?
public enum ZoomMethod { Enabled, Disabled }
public enum FadeCharacter { PlayerOnly, PlayerAndWeapons, Disabled }
public enum CameraSnapping { Always, OnMovementInput, Never }
public enum CrosshairIcon { Enabled, Disabled }

// Gizmos
public enum GizmoColors { yellow, red, green, cyan }
