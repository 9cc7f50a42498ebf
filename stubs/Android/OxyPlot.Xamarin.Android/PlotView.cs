// Stand-in for OxyPlot.Xamarin.Android's PlotView (Android is the host and is not on this machine): an
// Android view that holds a PlotModel of OxyPlot.Core and updates it when the plot is invalidated (so the
// axes' actual ranges follow the data, as after a redraw on the device); nothing is drawn.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace OxyPlot.Xamarin.Android
{
    public class PlotView : View, IPlotView
    {
        private PlotModel model;

        protected PlotView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public PlotView(Context context) : base(context)
        {
        }

        public PlotView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PlotView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        /// <summary>The model shown; setting it attaches it to this view and updates it.</summary>
        public PlotModel Model
        {
            get => model;
            set
            {
                if (model == value)
                {
                    return;
                }

                if (model != null)
                {
                    ((IPlotModel)model).AttachPlotView(null);
                }

                model = value;
                if (model != null)
                {
                    ((IPlotModel)model).AttachPlotView(this);
                }

                InvalidatePlot(true);
            }
        }

        public Model ActualModel => model;

        PlotModel IPlotView.ActualModel => model;

        public IController ActualController => null;

        IController IView.ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, Width, Height);

        /// <summary>Updates the model (and its data when updateData is true), as a redraw does.</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            ((IPlotModel)model)?.Update(updateData);
        }

        public void HideTracker()
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void SetClipboardText(string text)
        {
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }
    }
}
