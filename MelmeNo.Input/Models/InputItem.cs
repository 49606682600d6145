/*
 * One frame's worth of pressed inputs: the list of directions and buttons held, and the command
 * state that SF4Memory.SendInput writes to the game for them.
 */
using System.Linq;
using MelmeNo.Common.Utilities;

namespace MelmeNo.Input.Models
{
    public class InputItem
    {
        /// <summary>
        /// The directions and buttons held, one InputEnum flag each.
        /// </summary>
        public SF4Memory.InputEnum[] Inputs { get; set; }

        /// <summary>
        /// All of Inputs joined with |, so Down and LightPunch give 18; no inputs give None.
        /// </summary>
        public SF4Memory.InputEnum InputCommandState
        {
            get { return Inputs.Aggregate(SF4Memory.InputEnum.None, (state, input) => state | input); }
        }

        public InputItem()
        {
            Inputs = new SF4Memory.InputEnum[0];
        }
    }
}
