/*
 * Presents the warehouses of one writable repository and several further repositories as a single
 * read-only observable list, while sending saves and removals to the writable one only. The
 * constructor copies every repository's warehouses into a private ObservableCollection once;
 * saving and removing then keep that collection in step with the writable repository.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TopDown.Interfaces;
using TopDown.Search;
using TopDown.Tools;

namespace TopDown.Database
{
    public class CompositeWarehouseRepository : IWarehouseRepository
    {
        private readonly IWarehouseRepository _adderWarehouseRepository;
        private readonly IEnumerable<IWarehouseRepository> _otherWarehouseRepositories;
        private ObservableCollection<CandidateDatabase> _warehouseRepositories;
        private readonly ReadOnlyObservableCollection<CandidateDatabase> _readOnlyCollectionOfWarehouses;

        public CompositeWarehouseRepository(IWarehouseRepository adderWarehouseRepository, IEnumerable<IWarehouseRepository> otherWarehouseRepositories)
        {
            _adderWarehouseRepository = adderWarehouseRepository;
            // Copying into a list enumerates the caller's sequence once and detaches it from later
            // changes to that sequence.
            _otherWarehouseRepositories = new List<IWarehouseRepository>(otherWarehouseRepositories);
            FillWarehouses();
            // The wrapper shares the same ObservableCollection, so saves and removals below show
            // up through CandidateWarehouses and raise its change notifications.
            _readOnlyCollectionOfWarehouses = new ReadOnlyObservableCollection<CandidateDatabase>(_warehouseRepositories);
        }

        private void FillWarehouses()
        {
            _warehouseRepositories = new ObservableCollection<CandidateDatabase>();
            // The writable repository's warehouses come first, followed by the others in their
            // given order.
            _warehouseRepositories.AddRange(_adderWarehouseRepository.CandidateWarehouses);
            _warehouseRepositories.AddRange(_otherWarehouseRepositories.SelectMany(r => r.CandidateWarehouses));
        }

        public ReadOnlyObservableCollection<CandidateDatabase> CandidateWarehouses
        {
            get { return _readOnlyCollectionOfWarehouses; }
        }

        public void SaveCandidateWarehouse(CandidateDatabase warehouse)
        {
            // Read-only warehouses are rejected before the writable repository is touched.
            if (warehouse.ReadOnly)
                throw new System.InvalidOperationException("Cannot save a readonly warehouse.");
            _adderWarehouseRepository.SaveCandidateWarehouse(warehouse);
            // Added to the combined list only after the save call returns; if it throws, the list
            // stays unchanged.
            _warehouseRepositories.Add(warehouse);
        }

        public void RemoveCandidateWarehouse(CandidateDatabase warehouse)
        {
            if (warehouse.ReadOnly)
                throw new System.InvalidOperationException("Cannot save a readonly warehouse.");
            _adderWarehouseRepository.RemoveCandidateWarehouse(warehouse);
            _warehouseRepositories.Remove(warehouse);
        }

        public CandidateDatabase GetCandidateDatabase(string id)
        {
            // Single throws when no warehouse, or more than one, has this id.
            return _warehouseRepositories.Single(d => d.InternalId == id);
        }
    }
}
