/*
 * Holds parallel time and value arrays with a Midas instance; Length is taken from the time array.
 */
namespace TopDown.Cadmium
{
    public class Transient
    {

        private Midas _midas;

        public Transient(double[] time, double[] value, Midas midas)
        {
            _midas = midas;
            Time = time;
            Value = value;
        }

        public double[] Time { get; private set; }

        public double[] Value { get; private set; }

        public int Length { get => Time.Length; }
    }
}
