/*
 * Wraps one action map, Character, which holds the ten actions the controller reads. Each action
 * is created under the same name the example's Feed actuates, so renaming one here cuts it off
 * from that input. Enabling or disabling Character switches all ten together.
 */
using UnityEngine.InputSystem;

namespace DALLEVIA
{
    // The project's input actions (in Unity, the class generated from its input actions asset).
    public class PlayerInput
    {
        public CharacterActions Character = new CharacterActions();

        public class CharacterActions : InputActionMap
        {
            public readonly InputAction Move, Run, Autorun, Crouch, Strafe, Fire1, Fire2, Jump, MouseScroll, Mouse;

            public CharacterActions()
            {
                Move = AddAction("Move");
                Run = AddAction("Run");
                Autorun = AddAction("Autorun");
                Crouch = AddAction("Crouch");
                Strafe = AddAction("Strafe");
                Fire1 = AddAction("Fire1");
                Fire2 = AddAction("Fire2");
                Jump = AddAction("Jump");
                MouseScroll = AddAction("MouseScroll");
                Mouse = AddAction("Mouse");
            }
        }
    }
}
