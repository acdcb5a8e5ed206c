/*
 * Two EventArgs subclasses. Each holds one value in a public field that its constructor sets: a
 * text string or an integer percent.
 */
namespace ThermoFisher.PSIFile
{
    using System;

    public class LabelEventArgs : EventArgs
    {
        public string _text;
        public LabelEventArgs(string text)        
        {
            _text = text;
        }
    }

    public class PercentEventArgs : EventArgs
    {
        public int _percent;
        public PercentEventArgs(int percent)
        {
            _percent = percent;
        }
    }
}
