/*
 * Event data holding one WPF Key, set in the constructor and read-only afterwards.
 */
using System;
using System.Windows.Input;

namespace AlvoNor
{
    public class KeyPressedArgs : EventArgs
    {
        public Key KeyPressed { get; private set; }

        public KeyPressedArgs(Key key)
        {
            KeyPressed = key;
        }
    }
}
