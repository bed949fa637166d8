// Stands in for DbLinq's DbLinq.Data.Linq.EntityRef<T>: a struct, so an entity's unassigned
// field reads as "no value" (HasLoadedOrAssignedValue false).
using System.Collections.Generic;
using System.Linq;

namespace DbLinq.Data.Linq
{
    public struct EntityRef<TEntity> where TEntity : class
    {
        TEntity _entity;
        IEnumerable<TEntity> _source;
        bool _hasValue;

        public EntityRef(TEntity entity)
        {
            _entity = entity;
            _source = null;
            _hasValue = true;
        }

        public EntityRef(IEnumerable<TEntity> source)
        {
            _entity = null;
            _source = source;
            _hasValue = false;
        }

        public EntityRef(EntityRef<TEntity> entityRef)
        {
            _entity = entityRef._entity;
            _source = entityRef._source;
            _hasValue = entityRef._hasValue;
        }

        /// <summary>A deferred source is read on first access.</summary>
        public TEntity Entity
        {
            get
            {
                if (!_hasValue && _source != null)
                {
                    _entity = _source.SingleOrDefault();
                    _source = null;
                    _hasValue = true;
                }
                return _entity;
            }
            set
            {
                _entity = value;
                _source = null;
                _hasValue = true;
            }
        }

        public bool HasLoadedOrAssignedValue { get { return _hasValue; } }
    }
}
