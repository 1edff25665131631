/*
 * Keeps a list of items and gives it out as a read-only view, building a new view only after the
 * list changes. Add and Clear change the list; products and IsEmpty read it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Beltato.Backend.Internal
{
    public class DataStructProvider<T> : IDataStructProvider<T>, IDataStructBucket<T>
    {
#region IIAPProductsProvider

        public ReadOnlyCollection<T> products
        {
            get
            {
                // A new view is needed after Add(List<T>) swaps the backing list, because the old
                // view would still wrap the previous list.
                if (_wasModified || _cachedProductsCollection == null)
                {
                    _cachedProductsCollection = _products.AsReadOnly();
                    _wasModified = false;
                }

                // Also built on the first read, so it is never null even before any Add or Clear.
                return _cachedProductsCollection;
            }
        }

#endregion

        public void Add(T p_productInfo)
        {
            _products.Add(p_productInfo);
            _wasModified = true;
        }

        public void Add(List<T> p_listData)
        {
            // Replaces rather than appends: the caller's list becomes the backing list, so later
            // Add or Clear calls here change that same list.
            _products = p_listData;
            _wasModified = true;
        }

        public bool IsEmpty()
        {
            return _products.Count == 0;
        }

        public void Clear()
        {
            _products.Clear();
            _wasModified = true;
        }

        private List<T> _products = new List<T>();
        private ReadOnlyCollection<T> _cachedProductsCollection;
        private bool _wasModified;
    }
}
