/*
 * Sheet that shows which projector is being processed and the current step, with a spinning
 * indicator. The caller sets strProjectorName, strIPAddress and strProcess and then calls init to
 * copy them into the labels. UIAnimation starts or stops the indicator, and CloseSheet dismisses
 * the sheet through Presentor.
 */
using System;

using Foundation;
using AppKit;

namespace Cloning_Mac
{
    //*----------------------------------------------------------------------
    //*
    //* Class Name:
    //*    Processing
    //*
    //* Description:
    //*    Processing window control class
    //*
    //*
    //*----------------------------------------------------------------------
    public partial class Processing : NSViewController
	{
        public string strProjectorName { get; set; } = "";
        public string strIPAddress { get; set; } = "";
        public string strProcess { get; set; } = "";

        private NSViewController _presentor;
        public NSViewController Presentor
        {
            get { return _presentor; }
            set { _presentor = value; }
        }

        public Processing (IntPtr handle) : base (handle)
		{
            _presentor = Presentor;

        }

        /// <summary>
        /// Needs the view loaded so the label outlets exist; later changes to the strings are not
        /// shown until init runs again.
        /// </summary>
        public void init()
        {
            lbPJName.StringValue = strProjectorName;
            lbIPAddr.StringValue = strIPAddress;
            lbProcess.StringValue = strProcess;
        }


        //---------------------------------
        // Display screen close process
        //---------------------------------        
        public void CloseSheet()
        {
            // Presentor must have been set by the presenting controller, or there is nothing to
            // dismiss from.
            Presentor.DismissViewController(this);
        }


        //---------------------------------
        // Indicator ON / OFF
        //---------------------------------        
        public void UIAnimation(bool style)
        {
            // The indicator's animator proxy is passed as the sender; true starts the spinning and
            // false stops it.
            NSObject process = indProgress.Animator;
            if(style)
                indProgress.StartAnimation(process);
            else
                indProgress.StopAnimation(process);

        }
    }
}
