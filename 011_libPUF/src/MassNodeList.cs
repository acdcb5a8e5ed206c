using System;
using System.Collections;

namespace libPUF
{
	/// <summary>
	/// Extends the functionality of PufDataList to encapsulate a list of MassNodes
	/// Note: this should be an inherited class that overrides some of the features
	/// of ArrayList.  Unfortunately, because MassNode is a subclass of PufData, it
	/// will not cast properly since ArrayList will be expecting a class of type
	/// PufData.
	/// </summary>
	public class MassNodeList : PufData, ICollection
	{
		/// <summary>
		/// Backing store; holds only MassNode objects, which the indexer casts back on read.
		/// </summary>
		private ArrayList _list;
		/// <summary>
		/// Next ID that Add gives to nodes without a positive ID. It is per list, starts at 1 and
		/// is never reset, so numbering continues after Clear.
		/// </summary>
		private int _current_id = 1;

		public MassNodeList()
		{
			_list = new ArrayList();
		}
		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="mnl"></param>
		public MassNodeList(MassNodeList mnl) : this()
		{
			// Each node is copied. Add gives a fresh ID only to copies whose ID is zero or
			// negative, so positive IDs carry over.
			foreach (MassNode m in mnl)
			{
				Add(new MassNode(m));
			}
		}

		/// <summary>
		/// This stores the given nodes themselves and bypasses Add, so no IDs are assigned.
		/// Disposing this list disposes those same node objects.
		/// </summary>
		public MassNodeList(System.Collections.Generic.IEnumerable<MassNode> mnl)
		{
			_list = new ArrayList();
			foreach (MassNode m in mnl)
			{
				_list.Add(m);
			}
		}
		public bool IsReadOnly
		{
			get{return _list.IsReadOnly;}
		}

		public MassNode this[int index]
		{
			get
			{
				return (MassNode)_list[index];
			}
			set
			{
				_list[index] = value;
			}
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		public void Insert(int index, MassNode value)
		{
			_list.Insert(index, value);
		}

		public void Remove(MassNode value)
		{
			_list.Remove(value);
		}

		public bool Contains(MassNode value)
		{
			return _list.Contains(value);
		}

		public void Clear()
		{
			_list.Clear();
		}

		public int IndexOf(MassNode value)
		{
			return _list.IndexOf(value);
		}

		/// <summary>
		/// A node with ID &lt;= 0 is given the next counter value, which changes the caller's node.
		/// Positive IDs are kept as they are, even when repeated.
		/// </summary>
		public int Add(MassNode value)
		{
			if (value.ID <= 0)
			{
				value.ID = _current_id;
				_current_id++;
			}
			return _list.Add(value);
		}

		public bool IsFixedSize
		{
			get{return _list.IsFixedSize;}
		}

		public bool IsSynchronized
		{
			get{return _list.IsSynchronized;}
		}

		public int Count
		{
			get{return _list.Count;}
		}

		public void CopyTo(Array array, int index)
		{
			_list.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get{return _list.SyncRoot;}
		}
		////////////////////////////////////////////////////////////
		//Statistics

		private double _LargestIntactMono;
		private double _LargestIntactAvg;
		private double _LargestmzMono;
		private double _LargestmzAvg;
		private double _FirstIntactMono;
		private double _FirstIntactAvg;
		private double _FirstmzMon;
		private double _FirstmzAvg;
		private double _LargestIntensity;
		private double _FirstIntensity;

		public double LargestIntactMono
		{

			get {return _LargestIntactMono;}
		}

		public double LargestIntactAvg
		{
			get{return _LargestIntactAvg;}
		}

		public double LargestMZMono
		{
			get{return _LargestmzMono;}
		}

		public double LargestMZAvg
		{
			get{return _LargestmzAvg;}
		}

		public double FirstIntactMono
		{
			get{return _FirstIntactMono;}
		}

		public double FirstIntactAvg
		{
			get{return _FirstIntactAvg;}
		}

		public double FirstMZMono
		{
			get{return _FirstmzMon;}
		}

		public double FirstMZAvg
		{
			get{return _FirstmzAvg;}
		}

		public double LargestIntensity
		{
			get{return _LargestIntensity;}
		}

		public double FirstIntensity
		{
			get{return _FirstIntensity;}
		}

		/// <summary>
		/// -1 means "no data"; these values stay when the list is empty.
		/// </summary>
		private void clearStats()
		{
			_LargestIntactMono = -1;
			_LargestIntactAvg = -1;
			_LargestmzMono = -1;
			_LargestmzAvg = -1;
			_FirstIntactMono = -1;
			_FirstIntactAvg = -1;
			_FirstmzMon = -1;
			_FirstmzAvg = -1;
			_LargestIntensity = -1;
			_FirstIntensity = -1;
		}
		/// <summary>
		/// Each maximum is taken on its own, so the five Largest values may come from different
		/// nodes. All First values come from the single node with the lowest ID.
		/// </summary>
		private void updateStats()
		{
			if (_list != null && _list.Count > 0)
			{
				//find the index of the first element
				int fei = 0;
				int low_id = 5000; //some arbitrarily large id since this is a 3-dimensional matrix

				MassNode m_i = new MassNode();

				//NOTE: taking the max or min of a single (Avg or Mono) quantity
				//may result in the other max or min quantity to be higher or lower
				//than they should be.
				for (int i = 0; i < _list.Count; ++i)
				{
					m_i = this[i];
					if (m_i.MonoisotopicMass >= _LargestIntactMono)
						_LargestIntactMono = m_i.MonoisotopicMass;
					if (m_i.MonoisotopicMZ >= _LargestmzMono)
						_LargestmzMono = m_i.MonoisotopicMZ;
					if (m_i.AverageMass >= _LargestIntactAvg)
						_LargestIntactAvg = m_i.AverageMass;
					if (m_i.AverageMZ >= _LargestmzAvg)
						_LargestmzAvg = m_i.AverageMZ;
					if (m_i.Intensity >= _LargestIntensity)
						_LargestIntensity = m_i.Intensity;
					//first id #
					if (m_i.ID <= low_id)
					{
						low_id = m_i.ID;
						fei = i;
					}
				}
				m_i = this[fei];
				_FirstIntactMono = m_i.MonoisotopicMass;
				_FirstIntactAvg = m_i.AverageMass;
				_FirstmzMon = m_i.MonoisotopicMZ;
				_FirstmzAvg = m_i.AverageMZ;
				_FirstIntensity = m_i.Intensity;
			}
			else
			{
				clearStats();
			}
		}
		/// <summary>
		/// Add and Remove do not refresh these values, so call this after changing the list.
		/// </summary>
		public void UpdateStatistics()
		{
			clearStats();
			updateStats();
		}

		public IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_list!=null)
				{
					// The list owns its nodes and disposes them with itself.
					foreach (MassNode m in _list)
						m.Dispose();
					_list.Clear();
				}
			}
			_list=null;
			base.Dispose (disposing);
		}


		/// <summary>
		/// Sorts an MassNodeList by Mass.
		/// </summary>
		/// <param name="mt">Mass type - Monoisotopic or Average</param>
		public void Sort(MassType mt)
		{
			IComparer sorter;
			if (mt == MassType.average)
			{
				sorter = new AverageMassNodeComparer();
			}
			else
			{
				sorter = new MonoisotopicMassNodeComparer();
			}
			_list.Sort(sorter);
		}

		/// <summary>
		/// Sorts in ascending order of monoisotopic mass
		/// </summary>
		private class MonoisotopicMassNodeComparer : IComparer
		{
			public int Compare(Object x, Object y)
			{
				MassNode mn_x = (MassNode)x;
				MassNode mn_y = (MassNode)y;
				return mn_x.MonoisotopicMass.CompareTo(mn_y.MonoisotopicMass);
			}
		}

		/// <summary>
		/// Sorts in ascending order of average mass
		/// </summary>
		private class AverageMassNodeComparer : IComparer
		{
			public int Compare(Object x, Object y)
			{
				MassNode mn_x = (MassNode)x;
				MassNode mn_y = (MassNode)y;
				return mn_x.AverageMass.CompareTo(mn_y.AverageMass);
			}
		}
	}

}
