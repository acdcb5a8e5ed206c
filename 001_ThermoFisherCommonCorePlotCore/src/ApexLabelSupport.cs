namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Keeps apex label candidates in a fixed table: while there is room every candidate is
    /// kept; then a new one replaces the smallest when it is larger.
    /// </summary>
    public class ApexLabelSupport : IConnectedPlotAutoLabelSupport
    {
        private readonly ApexLabelCandidate[] _table;

        public ApexLabelSupport(ApexLabelCandidate[] table)
        {
            _table = table;
        }

        public int AddCandidate(int count, int index, double position, int x, int y, double intensity)
        {
            var candidate = new ApexLabelCandidate { Priority = intensity, Position = position, Index = index, X = x, Y = y };
            if (count < _table.Length)
            {
                _table[count] = candidate;
                return count + 1;
            }

            var smallest = 0;
            for (var i = 1; i < _table.Length; i++)
            {
                if (_table[i].Priority < _table[smallest].Priority)
                {
                    smallest = i;
                }
            }

            if (_table.Length != 0 && intensity > _table[smallest].Priority)
            {
                _table[smallest] = candidate;
            }

            return count;
        }
    }
}
