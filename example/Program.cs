/*
 * Drives a fixed test scene for the DALLEVIA character from a text script on standard input, one
 * line at a time, and prints the state after each run of frames. Main takes the input mode from
 * its single argument, builds one Scene and passes each line to Run. Run either edits the shared
 * ControllerConfig through Set, or feeds every action through Feed and then steps the engine.
 * Frames counts across all lines, so each printed frame number is a total since the scene was
 * built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cinemachine;
using DALLEVIA;
using UnityEngine;
using UnityEngine.InputSystem;

// The host's part, as Unity would do it: the fixed scene, its frame loop and an input device.
public class Scene
{
    public const float Step = 0.02f; // 50 frames a second.
    /// <summary>
    /// Feed pushes each of these on every script line, in this order; a word naming any other
    /// action makes the line unreadable.
    /// </summary>
    static readonly string[] Actions = { "Move", "Strafe", "Run", "Autorun", "Crouch", "Jump", "Fire1", "Fire2", "Mouse", "MouseScroll" };

    public readonly PlayerInputSystem Mode;
    public readonly ControllerConfig Config = ScriptableObject.CreateInstance<ControllerConfig>();
    public readonly GameObject Player, CameraTarget, Crosshair;
    public readonly CharacterController Capsule;
    public readonly ModularController Controller;
    public readonly Cinemachine3rdPersonFollow Follow;
    public readonly Renderer Body, Weapon;
    public int Frames;

    public Scene(PlayerInputSystem mode)
    {
        // Clears whatever an earlier Scene left in the engine, so only the objects built below
        // exist and receive frames.
        Engine.Reset();
        Mode = mode;
        // The ground's top face is at y=0; the ceiling's underside, at 1.75-0.25=1.5, is below the
        // default standing height of 2 and above the default crouch height of 1.
        Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f));
        Box("Ceiling", new Vector3(-7f, 1.75f, 0f), new Vector3(6f, 0.5f, 4f));
        Quaternion tilt = Quaternion.Euler(0f, 0f, 50f);
        // Offsetting the centre by tilt*(3,-0.5,0) puts the top face's lower edge, local
        // (-3,0.5,0), at (4,0,0). The 50-degree surface, steeper than the default maxSlopeAngle of
        // 45, therefore rises from the ground toward +x.
        Box("Slope", new Vector3(4f, 0f, 0f) + tilt * new Vector3(3f, -0.5f, 0f), new Vector3(6f, 1f, 4f)).transform.rotation = tilt;
        GameObject platform = Box("Platform", new Vector3(0f, 0f, -7f), new Vector3(6f, 0.2f, 6f));
        platform.AddComponent<Rigidbody>().isKinematic = true;
        platform.AddComponent<RotatingPlatform>();

        Player = new GameObject("Player");
        Capsule = Player.AddComponent<CharacterController>();
        Player.AddComponent<ModularInputController>().input = mode;
        Controller = Player.AddComponent<ModularController>();
        Controller.config = Config;
        ModularCamera rig = Player.AddComponent<ModularCamera>();
        rig.CameraTarget = CameraTarget = Child("CameraTarget");
        GameObject vcam = Child("Virtual Camera");
        vcam.AddComponent<CinemachineVirtualCamera>();
        Follow = vcam.AddComponent<Cinemachine3rdPersonFollow>();
        Body = Child("Body").AddComponent<SkinnedMeshRenderer>();
        Weapon = Child("Weapon").AddComponent<MeshRenderer>();
        rig.crosshair = Crosshair = new GameObject("Crosshair");
        new GameObject("Main Camera").AddComponent<Camera>();
    }

    static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        var box = new GameObject(name);
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    GameObject Child(string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(Player.transform);
        return child;
    }

    // Runs one script line: a setting, or frames with inputs held. Returns the state after frames.
    public string Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return null;
        }
        // A set line needs exactly three words; any other line starting with set reaches int.Parse
        // and is rejected.
        if (words[0] == "set" && words.Length == 3)
        {
            Set(words[1], words[2]);
            return null;
        }

        // The first word is the frame count; 0 or less still feeds the inputs and prints the state
        // without stepping the engine.
        int frames = int.Parse(words[0], CultureInfo.InvariantCulture);
        var held = new Dictionary<string, float[]>();
        foreach (string[] input in words.Skip(1).Select(w => w.Split('=')))
        {
            if (Array.IndexOf(Actions, input[0]) < 0 || input.Length > 2)
            {
                throw new FormatException(input[0]);
            }
            // A one-axis action named alone is held fully: Jump gives {1}, Run=0.5 gives {0.5} and
            // Move=0,1 gives {0,1}. Move or Mouse alone fails, since the action's own name is then
            // parsed as its numbers. A repeated action keeps its last value.
            held[input[0]] = input.Length == 1 && Axes(input[0]) == 1 ? new[] { 1f } : Numbers(input[^1], Axes(input[0]));
        }
        // Every action is fed on every line, unnamed ones as zeros, so an input stays held only
        // for the frames of a line that names it.
        foreach (string action in Actions)
        {
            Feed(action, held.GetValueOrDefault(action, new float[2]));
        }
        for (int i = 0; i < frames; i++, Frames++)
        {
            Engine.Frame(Step);
        }
        return State();
    }

    // The inspector's part: an enum member name, a number, or x,y,z.
    void Set(string name, string value)
    {
        // The field is looked up by its exact public name. In ControllerConfig every field that is
        // neither an enum nor a Vector3 is a float, which the last branch relies on.
        var field = typeof(ControllerConfig).GetField(name) ?? throw new FormatException(name);
        Type type = field.FieldType;
        if (type.IsEnum)
        {
            field.SetValue(Config, Enum.TryParse(type, value, out object member) ? member : throw new FormatException(value));
        }
        else if (type == typeof(Vector3))
        {
            float[] xyz = Numbers(value, 3);
            field.SetValue(Config, new Vector3(xyz[0], xyz[1], xyz[2]));
        }
        else
        {
            field.SetValue(Config, Numbers(value, 1)[0]);
        }
    }

    static int Axes(string action) => action == "Move" || action == "Mouse" ? 2 : 1;

    static float[] Numbers(string text, int count)
    {
        // The invariant culture reads 1.5 the same on any machine; a count of comma-separated
        // parts other than the one asked for is rejected.
        float[] numbers = text.Split(',').Select(n => float.Parse(n, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        return numbers.Length == count ? numbers : throw new FormatException(text);
    }

    // The device: NewInput actuates PlayerInput's actions; Legacy sets the Input Manager's axes.
    void Feed(string action, float[] value)
    {
        if (Mode == PlayerInputSystem.NewInput)
        {
            // In the InputAction stub a zero value is the rest state, so feeding zeros cancels a
            // held action instead of performing it.
            InputAction.Actuate(action, Axes(action) == 2 ? new Vector2(value[0], value[1]) : value[0]);
        }
        else if (action == "Move")
        {
            Input.Set("Horizontal", value[0]);
            Input.Set("Vertical", value[1]);
        }
        else if (action == "Mouse")
        {
            Input.Set("Mouse X", value[0]);
            Input.Set("Mouse Y", value[1]);
        }
        else
        {
            Input.Set(action == "MouseScroll" ? "Mouse ScrollWheel" : action, value[0]);
        }
    }

    public string State()
    {
        Transform player = Player.transform, target = CameraTarget.transform;
        ModularController c = Controller;
        // The invariant culture keeps a dot as the decimal mark; parent prints - while the player
        // has no parent.
        return string.Create(CultureInfo.InvariantCulture,
            $"frame={Frames} pos={player.position.x:F2},{player.position.y:F2},{player.position.z:F2} yaw={player.eulerAngles.y:F2} " +
            $"grounded={Capsule.isGrounded} onGround={c.onGround} running={c.isRunning} autorun={c.isAutorun} crouching={c.isCrouching} " +
            $"jumping={c.isJumping} falling={c.isFalling} sliding={c.isSliding} head={c.headCollision} height={Capsule.height:F2} " +
            $"parent={player.parent?.gameObject.name ?? "-"} zoom={Follow.CameraDistance:F2} " +
            $"target={target.localEulerAngles.x:F2},{target.localEulerAngles.y:F2},{target.localPosition.y:F2} " +
            $"cursor={Cursor.visible},{Cursor.lockState} crosshair={Crosshair.activeSelf} body={Body.shadowCastingMode} weapon={Weapon.shadowCastingMode}");
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 1 || !Enum.TryParse(args[0], out PlayerInputSystem mode))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- Legacy|NewInput < script.txt");
            return 2;
        }
        var scene = new Scene(mode);
        for (string line; (line = Console.ReadLine()) != null;)
        {
            try
            {
                string state = scene.Run(line);
                if (state != null)
                {
                    Console.WriteLine(state);
                }
            }
            catch (FormatException)
            {
                Console.Error.WriteLine("cannot read: " + line);
            }
        }
        return 0;
    }
}
