using System.Collections.ObjectModel;
using TopDown.Search;

namespace TopDown.Interfaces
{
    /// <summary>
    /// A store of candidate warehouses: lists them, and saves, removes and finds one by its id.
    /// </summary>
    public interface IWarehouseRepository
    {
        ReadOnlyObservableCollection<CandidateDatabase> CandidateWarehouses { get; }

        void SaveCandidateWarehouse(CandidateDatabase warehouse);

        void RemoveCandidateWarehouse(CandidateDatabase warehouse);

        CandidateDatabase GetCandidateDatabase(string id);
    }
}
