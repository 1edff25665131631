/*
 * Wraps a bundle-version DAO bound to the "BeltatoBundleVersionTable" table: Get returns its
 * stored value object, and Insert calls Clear on the DAO before adding the new version string.
 */
using Beltato.Backend.DAO;
using UnityEngine;

namespace Beltato.Backend
{
    public class BeltatoBundleVersionInterpreter
    {
        BeltatoBundleVersionDAO _dao;
        
        public BeltatoBundleVersionInterpreter()
        {
            _dao = new BeltatoBundleVersionDAO("BeltatoBundleVersionTable");
        }

        public BeltatoBundleVersionVO Get()
        {
            return _dao.Get();
        }

        public void Insert(string p_bundleVersion)
        {
            _dao.Clear();
            _dao.Add(p_bundleVersion);
        }
    }
}
