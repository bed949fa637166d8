/*
 * A WPF data control that shows a chart inside MVGraphHost and takes its label text from the
 * device's resource provider. Initialize loads the provider and then applies the labels. GetPego
 * tears down any existing chart through Close and hosts a new one. Close detaches and disposes the
 * hosted chart, logging failures instead of throwing them.
 */
using System;
using System.Windows;
using DPI;
using DPI.Localization;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using System.Data;
using SOLRELIO.Controls;

namespace DalraLor
{
    public partial class MVChartControl : DataControl
    {
        IResourceProvider _resourceProvider;
        Pego _pego;

        public IResourceProvider ResourceProvider {
            get { return _resourceProvider; }
            set {_resourceProvider = value;}
        }
        System.Globalization.CultureInfo Info = new System.Globalization.CultureInfo("en-US");

        public override void Initialize()
        {
            base.Initialize();
            // The provider must be set before ApplyLables, which reads every label through it and
            // would fail on a null provider.
            ResourceProvider = Device.ResourceProvider;
            ApplyLables();
        }

        public MVChartControl()
        {
            
            this.InitializeComponent();
            
        }

        /// <summary>
        /// Gets the pego object from the MV report.
        /// </summary>
        /// <returns>pego object</returns>
        public Pego GetPego()
        {
            // Closing first disposes the chart from an earlier call, so repeated calls replace the
            // previous chart instead of leaving it alive.
            Close();
            _pego = new Pego();

            MVGraphHost.Child = _pego;
            return _pego;
        }

        public override void Close()
        {
            base.Close();
            //try and clear the child from the host and table
            //so no errors appear
            try {
                RemoveLogicalChild(MVGraphHost);
                MVGraphHost.Child = null;

                //dispose the pego object in the report
                if (_pego != null) {
                    _pego.Dispose();
                }
            } catch (Exception ex) {
                DPI.Log.Error("Error occured while dispoing MV Report object", ex);
            }
        }

        /// <summary>
        /// Each label's text comes from GetString with the key shown here, so changing what a label
        /// displays means changing its resource key in this method.
        /// </summary>
        public void ApplyLables() {
            RPODevice.Text = ResourceProvider.GetString("SnapOnInitiatedOutletStiffness");
            RPOSnapOn.Text = ResourceProvider.GetString("DeviceInitiatedOutletStiffness");

            LPODevice.Text = ResourceProvider.GetString("SnapOnInitiatedInletStiffness");
            LPOSnapOn.Text = ResourceProvider.GetString("DeviceInitiatedInletStiffness");

            DPAbort.Text   =  ResourceProvider.GetString("Abort");
        }

    }
}
