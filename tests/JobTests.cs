/*
 * Drives the character controller through scripted scenes and checks the resulting positions,
 * angles, flags and render settings. Play hands each line of a script to Scene.Run in order. A
 * line reads either as "set <setting> <value>" or as a frame count followed by the inputs held for
 * those frames. Tests then keep calling Run on the scene that Play returns. From the assertions,
 * 50 frames move the player one second's worth at the set speed, so each frame is 0.02 s.
 */
using DALLEVIA;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

// Each job driven through the example's scene, as a script would drive it. The engine stand-in
// is static, so the tests share one class and run one at a time.
public class JobTests
{
    /// <summary>
    /// Splits only on '\n', so a script must not contain "\r\n" line endings. Every line, including
    /// settings, is applied in order before the scene is returned. The mode picks which input path
    /// reads the same script.
    /// </summary>
    static Scene Play(string script, PlayerInputSystem mode = PlayerInputSystem.Legacy)
    {
        var scene = new Scene(mode);
        foreach (string line in script.Split('\n'))
        {
            scene.Run(line);
        }
        return scene;
    }

    /// <summary>
    /// Yaw reads eulerAngles.y, which lies in 0 to 360, so a small left turn would read near 360
    /// rather than as a negative number.
    /// </summary>
    static Vector3 Position(Scene scene) => scene.Player.transform.position;
    static float Yaw(Scene scene) => scene.Player.transform.eulerAngles.y;
    /// <summary>
    /// The camera target's local Euler angles carry the pitch in x and the orbit in y. A tilt of
    /// -30 therefore reads as 330.
    /// </summary>
    static Vector3 Target(Scene scene) => scene.CameraTarget.transform.localEulerAngles;

    [Fact]
    public void WalksForwardAtBaseSpeedOnTheGround()
    {
        var scene = Play("set baseSpeed 4\n50 Move=0,1");
        Assert.InRange(Position(scene).z, 3.8f, 4.1f);
        // The capsule may rest up to its skin width above the ground, so y is bounded by skinWidth
        // rather than checked against zero.
        Assert.InRange(Position(scene).y, 0f, scene.Capsule.skinWidth + 0.001f);
        Assert.Equal(0f, Position(scene).x);
        Assert.True(scene.Capsule.isGrounded);
    }

    [Fact]
    public void WalksBackAtBackwardsSpeedUnlessDisabled()
    {
        // Backwards speed is 2 per second, so 50 frames give z = -2. The leading "2" frames let
        // the scene settle before input starts.
        Assert.Equal(-2f, Position(Play("2\n50 Move=0,-1")).z, 2);
        Assert.Equal(0f, Position(Play("set walkBackwards Disabled\n2\n50 Move=0,-1")).z, 2);
    }

    [Fact]
    public void StrafesWithKeysMoveXAndRightMouse()
    {
        Assert.Equal(3f, Position(Play("2\n50 Strafe=1")).x, 2);
        Assert.Equal(0f, Position(Play("set strafeKeys Disabled\n2\n50 Strafe=1")).x, 2);
        Assert.Equal(3f, Position(Play("set rotateKeys Disabled\n2\n50 Move=1,0")).x, 2);
        // With mouse rotation disabled, holding Fire2 does not turn the player. Move.x then
        // strafes at 3 per second instead of turning, and yaw stays at 0.
        var mouse = Play("set rotateMouse Disabled\n2\n50 Fire2 Mouse=1,0 Move=1,0");
        Assert.Equal(3f, Position(mouse).x, 2);
        Assert.Equal(0f, Yaw(mouse), 2);
    }

    [Fact]
    public void TurnsWithKeysWithoutMoving()
    {
        var scene = Play("2\n10 Move=1,0");
        // At 0.02 s a frame this comes to 20 degrees, with no drift in x or z.
        Assert.Equal(10 * (10f * 10 * Scene.Step), Yaw(scene), 2); // 10 frames of rotateSpeed x 10 x dt.
        Assert.Equal(0f, Position(scene).x, 2);
        Assert.Equal(0f, Position(scene).z, 2);
    }

    [Fact]
    public void RunsByToggleOrHoldUnlessDisabled()
    {
        var toggle = Play("2\n1 Run\n50 Move=0,1");
        // Toggled running covers 7 over 50 frames. After the second Run press toggles it off, 25
        // walking frames add 2, giving 9.
        Assert.Equal(7f, Position(toggle).z, 2);
        toggle.Run("1 Run");
        toggle.Run("25 Move=0,1");
        Assert.Equal(9f, Position(toggle).z, 2);

        var hold = Play("set running HoldButton\n2\n25 Move=0,1 Run\n25 Move=0,1");
        // 25 frames held running at 7 per second give 3.5. After Run is released, 25 walking
        // frames at 4 give 2.
        Assert.Equal(3.5f + 2f, Position(hold).z, 2);
        Assert.Equal(4f, Position(Play("set running Disabled\n2\n1 Run\n50 Move=0,1")).z, 2);
    }

    [Fact]
    public void AutoRunWalksUntilCancelledAndBothFireButtonsWalk()
    {
        var scene = Play("2\n1 Autorun\n51");
        Assert.True(scene.Controller.isAutorun);
        Assert.Equal(4f, Position(scene).z, 2);
        scene.Run("1 Move=0,-1");
        scene.Run("10");
        Assert.False(scene.Controller.isAutorun);
        // Autorun is cancelled by backward input. The expected z is 4.08, 0.08 past the autorun
        // distance, and it stays there over the next ten frames.
        Assert.Equal(4.08f, Position(scene).z, 2);

        // Holding Fire1 and Fire2 together walks forward at base speed with no movement axis.
        Assert.Equal(4f, Position(Play("2\n50 Fire1 Fire2")).z, 2);
    }

    [Fact]
    public void CrouchTogglesHeightAndSpeed()
    {
        var scene = Play("2\n1 Crouch\n50 Move=0,1");
        Assert.True(scene.Controller.isCrouching);
        Assert.Equal(1f, scene.Capsule.height);
        // Crouching halves the capsule height to 1 and slows walking to 1.5 per second.
        Assert.Equal(1.5f, Position(scene).z, 2);
        scene.Run("1 Crouch");
        scene.Run("1");
        Assert.False(scene.Controller.isCrouching);
        Assert.Equal(2f, scene.Capsule.height);
    }

    [Fact]
    public void StaysCrouchedUnderTheCeiling()
    {
        // Strafing left for 200 frames carries the crouched player under the ceiling, which sets
        // headCollision.
        var scene = Play("2\n1 Crouch\n200 Strafe=-1");
        Assert.True(scene.Controller.headCollision);
        scene.Run("1 Crouch");
        // Under the ceiling, pressing Crouch does not stand the player up, and Jump does not leave
        // the ground.
        scene.Run("10 Jump");
        Assert.True(scene.Controller.isCrouching);
        Assert.True(scene.Capsule.isGrounded);
        scene.Run("200 Strafe=1");
        Assert.False(scene.Controller.headCollision);
        scene.Run("1 Crouch");
        scene.Run("1");
        Assert.False(scene.Controller.isCrouching);
    }

    [Fact]
    public void JumpRisesToMaxHeightAndLandsWithinMaxTime()
    {
        var scene = Play("2");
        float top = 0;
        int frames = 0;
        do
        {
            scene.Run("1 Jump");
            top = Mathf.Max(top, Position(scene).y);
            frames++;
        }
        while (!scene.Capsule.isGrounded && frames < 100);
        Assert.InRange(top, 0.95f, 1.2f);
        // At 0.02 s a frame, landing takes 35 to 45 frames.
        Assert.InRange(frames * Scene.Step, 0.7f, 0.9f);

        // Holding Jump after landing does not jump again. A frame without Jump is needed before
        // the next press lifts off.
        scene.Run("20 Jump");
        Assert.True(scene.Capsule.isGrounded);
        scene.Run("1");
        scene.Run("1 Jump");
        Assert.False(scene.Capsule.isGrounded);
    }

    [Fact]
    public void JumpDisabledAndCrouchJumpDisabledStayOnTheGround()
    {
        Assert.True(Play("set jump Disabled\n2\n10 Jump").Capsule.isGrounded);
        Assert.True(Play("set crouchJump Disabled\n2\n1 Crouch\n2\n10 Jump").Capsule.isGrounded);
        // Without the crouchJump setting the same crouch-then-jump script leaves the ground, which
        // shows that setting is what keeps the other case grounded.
        Assert.False(Play("2\n1 Crouch\n2\n10 Jump").Capsule.isGrounded);
    }

    [Fact]
    public void WalkingOffTheEdgeFalls()
    {
        // 140 forward frames walk the player to the edge, and 10 frames with no input are then
        // enough to drop more than 1 unit.
        var scene = Play("2\n140 Move=0,1");
        float y = Position(scene).y;
        scene.Run("10");
        Assert.False(scene.Capsule.isGrounded);
        Assert.True(scene.Controller.isFalling);
        Assert.True(Position(scene).y < y - 1);
    }

    [Fact]
    public void SlidesDownSteepSlopesUnlessDisabled()
    {
        // Strafing right for 100 frames climbs onto a steep slope past x = 4.5. Ten further idle
        // frames let the slope push the player back by at least 0.5.
        var scene = Play("2\n100 Strafe=1");
        Assert.True(scene.Controller.isSliding);
        float x = Position(scene).x;
        Assert.True(x > 4.5f);
        scene.Run("20");
        Assert.True(Position(scene).x < x - 0.5f);

        var still = Play("set sliding Disabled\n2\n100 Strafe=1");
        x = Position(still).x;
        still.Run("20");
        Assert.False(still.Controller.isSliding);
        // With sliding disabled, x holds to three decimals over the same idle frames.
        Assert.Equal(x, Position(still).x, 3);
    }

    [Fact]
    public void RidesKinematicPlatformsAndLetsGoInTheAir()
    {
        // Walking back for 125 frames puts the player on the object named "Platform", which
        // becomes the player's parent.
        var scene = Play("2\n125 Move=0,-1\n1");
        Assert.Equal("Platform", scene.Player.transform.parent.gameObject.name);
        float yaw = Yaw(scene);
        // Offsets are taken from the point (0,0,-7). In 50 frames the player's yaw grows by 50
        // degrees, and the offset keeps its length while sweeping 50 degrees, which fits a turn
        // about that point.
        Vector3 from = Position(scene) - new Vector3(0, 0, -7);
        scene.Run("50");
        Vector3 to = Position(scene) - new Vector3(0, 0, -7);
        Assert.Equal(yaw + 50, Yaw(scene), 0);
        Assert.Equal(from.magnitude, to.magnitude, 2);
        Assert.Equal(50, Vector3.Angle(from, to), 0);

        scene.Run("5 Jump");
        Assert.Null(scene.Player.transform.parent);
        // With moveWithPlatforms disabled, the same walk leaves the player unparented.
        Assert.Null(Play("set moveWithPlatforms Disabled\n2\n125 Move=0,-1\n1").Player.transform.parent);
    }

    [Fact]
    public void BothInputSystemsDriveTheSameMovement()
    {
        // Both input systems get the same mixed script. Forward z is three 20-frame stretches of
        // 2.8, 1.6 and 2.8, summing to 7.2. The 20 frames back take off 0.8. The final Jump leaves
        // the player airborne.
        const string script = "set running HoldButton\n2\n20 Move=0,1 Run\n20 Move=0,1\nset running Toggle\n1 Run\n20 Move=0,1\n1 Run\n" +
            "1 Crouch\n20 Move=0,-1\n1 Crouch\n5 MouseScroll=-1\n5 MouseScroll=1\n3\n15 Jump";
        Scene legacy = Play(script), newInput = Play(script, PlayerInputSystem.NewInput);
        // State() must match between both scenes, and z and grounding are checked on the new-input
        // scene.
        Assert.Equal(legacy.State(), newInput.State());
        Assert.Equal(7.2f - 0.8f, Position(newInput).z, 2);
        Assert.False(newInput.Capsule.isGrounded);
    }

    [Fact]
    public void MouseLookTurnsAndTiltsWithinTheClamps()
    {
        // Mouse movement alone does not turn the player. With Fire2 held, Mouse=1 turns 20 degrees
        // over 10 frames.
        var scene = Play("2\n10 Mouse=1,0");
        Assert.Equal(0f, Yaw(scene), 2);
        scene.Run("10 Fire2 Mouse=1,0");
        Assert.Equal(20f, Yaw(scene), 2);
        scene.Run("50 Fire2 Mouse=0,1");
        // Pitch clamps at -30, read as 330, on upward mouse movement and at 70 on downward
        // movement.
        Assert.Equal(360f - 30f, Target(scene).x, 0);
        scene.Run("100 Fire2 Mouse=0,-1");
        Assert.Equal(70f, Target(scene).x, 0);

        var always = Play("set rotateMouse MouseMovement\n2\n10 Mouse=1,1");
        Assert.Equal(20f, Yaw(always), 2);
        Assert.True(Target(always).x > 300f);
        var never = Play("set rotateMouse Disabled\n2\n10 Fire2 Mouse=1,1");
        Assert.Equal(0f, Yaw(never), 2);
        Assert.Equal(0f, Target(never).x, 2);
        // With the new input system, mouse deltas of 20 and then 40 for ten frames each add up to
        // 60 degrees of yaw.
        var newInput = Play("set rotateMouse MouseMovement\n2\n10 Mouse=20,0\n10 Mouse=40,0", PlayerInputSystem.NewInput);
        Assert.Equal(60f, Yaw(newInput), 2);
    }

    [Fact]
    public void OrbitsAndSnapsBackAsSet()
    {
        // "Always" snaps the orbit back during idle frames. "OnMovementInput" snaps only once the
        // player strafes. "Never" keeps the orbit until Fire2 is held. Orbit y under 0.5 counts as
        // snapped.
        foreach (string snapping in new[] { "Always", "OnMovementInput", "Never" })
        {
            var scene = Play($"set cameraSnapping {snapping}\n2\n20 Fire1 Mouse=1,0\n100");
            Assert.Equal(snapping == "Always", Target(scene).y < 0.5f);
            scene.Run("100 Strafe=1");
            Assert.Equal(snapping != "Never", Target(scene).y < 0.5f);
            scene.Run("100 Fire2");
            Assert.True(Target(scene).y < 0.5f);
        }
        Assert.Equal(0f, Target(Play("set cameraRotateAround Disabled\n2\n20 Fire1 Mouse=1,0")).y);
    }

    [Fact]
    public void ZoomStepsWithinLimitsUnlessDisabled()
    {
        var scene = Play("2\n10 MouseScroll=-1");
        // Ten scroll-out frames leave the distance between 4 and 7.9. 200 frames reach the cap of
        // 8, and scrolling in reaches the floor of 2.
        Assert.InRange(scene.Follow.CameraDistance, 4f, 7.9f);
        scene.Run("200 MouseScroll=-1");
        Assert.Equal(8f, scene.Follow.CameraDistance, 2);
        scene.Run("200 MouseScroll=1");
        Assert.Equal(2f, scene.Follow.CameraDistance, 2);
        scene.Run("set zoom Disabled");
        scene.Run("1");
        // Disabling zoom sets the camera distance to 0 after one frame.
        Assert.Equal(0f, scene.Follow.CameraDistance);
    }

    [Fact]
    public void FadesWhenTheCameraIsTooClose()
    {
        var scene = Play("set zoom Disabled\n2");
        // With the camera distance at 0, the body is drawn as shadows only while the weapon stays
        // lit by default. Re-enabling zoom for 30 frames restores the body.
        Assert.Equal(ShadowCastingMode.ShadowsOnly, scene.Body.shadowCastingMode);
        Assert.Equal(ShadowCastingMode.On, scene.Weapon.shadowCastingMode);
        scene.Run("set zoom Enabled");
        scene.Run("30");
        Assert.Equal(ShadowCastingMode.On, scene.Body.shadowCastingMode);

        var both = Play("set fadeWhenTooClose PlayerAndWeapons\nset zoom Disabled\n2");
        Assert.Equal(ShadowCastingMode.ShadowsOnly, both.Weapon.shadowCastingMode);
        both.Run("set zoom Enabled");
        both.Run("30");
        Assert.Equal(ShadowCastingMode.On, both.Weapon.shadowCastingMode);
        // With fading disabled, the body renders normally even at distance 0.
        Assert.Equal(ShadowCastingMode.On, Play("set fadeWhenTooClose Disabled\nset zoom Disabled\n2").Body.shadowCastingMode);
    }

    [Fact]
    public void CursorFollowsHideAndMovementSettings()
    {
        // Cursor is static, so each check reads the state left by the latest scene run, and
        // discarded scenes still count.
        Play("set hideCursor Always\n1");
        Assert.False(Cursor.visible);
        var scene = Play("set hideCursor Never\n1");
        Assert.True(Cursor.visible);
        scene.Run("set hideCursor OnRightMouseDown");
        scene.Run("1 Fire1");
        Assert.True(Cursor.visible);
        scene.Run("1 Fire2");
        Assert.False(Cursor.visible);
        scene.Run("set hideCursor EitherMouseDown");
        scene.Run("1");
        Assert.True(Cursor.visible);
        scene.Run("1 Fire1");
        Assert.False(Cursor.visible);
        // The "Never" frame resets visibility before the left-button mode is checked. Releasing
        // Fire1 shows the cursor again.
        scene.Run("set hideCursor Never");
        scene.Run("1");
        scene.Run("set hideCursor OnLeftMouseDown");
        scene.Run("1 Fire2");
        Assert.True(Cursor.visible);
        scene.Run("1 Fire1");
        Assert.False(Cursor.visible);
        scene.Run("1");
        Assert.True(Cursor.visible);

        Play("set cursorMovement Locked\n1");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Play("set cursorMovement Confined\n1");
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        Play("set cursorMovement None\n1");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void CrosshairAndCameraTargetOffset()
    {
        Assert.False(Play("set crosshair Disabled\n1").Crosshair.activeSelf);
        var scene = Play("set cameraPositionOffset 0,0.5,0\n2");
        Assert.True(scene.Crosshair.activeSelf);
        // The camera target sits at 0.8 times the capsule height plus the offset's y. That gives
        // 2.1 standing at height 2 and 1.3 crouched at height 1.
        Assert.Equal(0.8f * 2 + 0.5f, scene.CameraTarget.transform.localPosition.y, 3);
        scene.Run("1 Crouch");
        scene.Run("2");
        Assert.Equal(0.8f * 1 + 0.5f, scene.CameraTarget.transform.localPosition.y, 3);
    }
}
