/*
 * A feature whose IsFeatureEnabled answers false for every name; construction is left entirely to
 * FeatureBase.
 */
using System;
using SOLRELIO.Core;
using SOLRELIO.Network;
using SOLRELIO.Configuration;
using DPI.Util;
using DPI.Feature;

namespace SOLRELIO.Core
{
    public class DebugFeature : FeatureBase, IFeature, IDisposable
    {

        public DebugFeature(string value, IDevice device): base(value, device)
        {
          
        }

        public bool IsFeatureEnabled( string name)
        {
            return false;
        }

    }
}
