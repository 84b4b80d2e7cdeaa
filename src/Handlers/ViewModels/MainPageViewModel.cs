/*
 * Loads an embroidery design picked by the user, splits its stitch points into color sections, and
 * drives a 2D viewer through a StichPointsGDI drawing helper. Pointer, wheel, pinch, pan, slider
 * and toolbar input all update a shared window origin (m_fWindowOrgX/Y) and scale (mscale), which
 * are then handed to the helper through RecalcPoints or ChangePadding. The stitch list stichPoints
 * serves as the "design loaded" test: most handlers reset the view through SetDefalutValues and
 * return when it is empty. The constructor finds the graphics view, slider and info border by name
 * on the page, and SetDefalutValues uses that slider. A one-second dispatcher timer blinks the
 * design box, and export writes the current points and section colors as a DST file.
 */
using Mopups.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.IO;
using System.Text;
using System.Linq;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Storage;
using BelvoFen.Classes.Models;
using BelvoFen.GUI.Controls;
using BelvoFen.Classes.Drawing;
using TordaVio.Classes.Export;
using Microsoft.Maui.Layouts;
using BelvoFen.GUI.Viwes;

namespace BelvoFen.Handlers.ViewModels
{
    internal class MainPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The last mouse-drag step in pixels (current pointer minus previous pointer), also passed
        /// to DrawingData, where SetDefalutValues has reset them to 0.
        /// </summary>
        public int originX = 0;
        public int originY = 0;
        /// <summary>
        /// True from pointer press to release; OnPointerMoved pans only while it is set.
        /// OnPanRecogninzed also clears it when it returns.
        /// </summary>
        public bool pan = false;
        /// <summary>
        /// Set only while OnZoomTouchPadPinch forwards a pinch to the wheel zoom, so that
        /// CalcNewDistance uses zoomAmountPinch instead of zoomAmount.
        /// </summary>
        public bool pinch = false;
        /// <summary>
        /// Outputs of DrawingData; def_scale sets the slider range after a load or a recenter.
        /// </summary>
        public int area = 0;
        public float def_scale = 1;
        /// <summary>
        /// View offset in pixels. Pans add their steps to it, and each zoom step slides it along
        /// the line toward or away from the zoom target.
        /// </summary>
        public float m_fWindowOrgX = 0;
        public float m_fWindowOrgY = 0;
        public float padding;

        /// <summary>
        /// Zoom value passed to DrawingData when a design is laid out; SetDefalutValues puts it
        /// back to 0.5.
        /// </summary>
        public float zoom = 0.5f;

        /// <summary>
        /// Pointer positions relative to the graphics view's bounds origin, used to compute each
        /// mouse-drag step.
        /// </summary>
        public CPoint currentMouse = new CPoint(0, 0);
        public CPoint prevMouse = new CPoint(0, 0);

        /// <summary>
        /// Slider value before the latest change. OnZoomSliderValueChanged compares against it to
        /// pick the zoom direction.
        /// </summary>
        public double sliderPrevPos = 1.0;

        /// <summary>
        /// Running scale factor. Each zoom step multiplies or divides it by zoomAmount (or by
        /// zoomAmountPinch during a pinch).
        /// </summary>
        public float mscale = 1.0f;

        /// <summary>
        /// Factor applied per step. For example, three scale-up steps from 1.0 give 1.0 × 0.775³ ≈
        /// 0.465, and one step down from 1.0 gives about 1.290.
        /// </summary>
        public float zoomAmount = 0.775f;
        public float zoomAmountPinch = 0.8f;

        /// <summary>
        /// Model that owns the viewer, the toolbar and sidebar item lists, and the ColorSections
        /// collection.
        /// </summary>
        public BelvoFen.Classes.Models.MainPage mMainPage;
        /// <summary>
        /// Drawing helper that lays out, pans, zooms and rotates the points. It also keeps the
        /// loaded file's name and extension for export.
        /// </summary>
        private StichPointsGDI mStichPoints;
        private BelvoFen.GUI.Viwes.MainPage mMainPageDlg;

        /// <summary>
        /// Controls looked up by name in the constructor; they stay null when no page is given.
        /// </summary>
        private Microsoft.Maui.Controls.GraphicsView gdc;
        private Microsoft.Maui.Controls.Slider zoomSlider;
        private Microsoft.Maui.Controls.Border DesignInfoCtrl;

        /// <summary>
        /// Summary line built by ShowDesignInfo after each load.
        /// </summary>
        public string strDesignInfo { get; private set; }

        public bool showPoints = false;

        /// <summary>
        /// Counts pointer moves while not panning. The crosshair is redrawn only on every tenth
        /// move.
        /// </summary>
        private int nDrawCrossHair = 0;

        /// <summary>
        /// Stitch mode given to each new section. Sidebar item 10 flips it and copies it to every
        /// existing section.
        /// </summary>
        bool sectionStichMode = true;

        /// <summary>
        /// Maximum of the zoom slider. After a load it is recomputed from def_scale plus
        /// nSliderRangeScale.
        /// </summary>
        public int nSliderRange = 20;
        public int nSliderRangeScale = 10;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Reads through to the model's viewer, so it works only after mMainPage is created in the
        /// constructor.
        /// </summary>
        public NViewer2D.Viewer2D m_Viewer2D
        {
            get { return mMainPage.mViewer2D; }
        }

        /// <summary>
        /// Each read rewires every item's action to ToolBarCommandHandler, so the index passed to
        /// that handler selects the command.
        /// </summary>
        public List<ToolBarItemT> ToolBarItems
        {
            get { var tbi = mMainPage.ToolBarItems;
                foreach (var t in tbi)
                {
                    t.action = ToolBarCommandHandler;
                }
                return tbi;
            }
        }

        /// <summary>
        /// Same wiring as ToolBarItems, but each item's action goes to SideBarCommandHandler, which
        /// uses its own index map.
        /// </summary>
        public List<ToolBarItemT> SideBarItems
        {
            get { var sbi = mMainPage.SideBarItems;
                foreach (var s in sbi)
                {
                    s.action = SideBarCommandHandler;
                }
                return sbi;
            }
        }
        /// <summary>
        /// The model's own collection, so Clear and Add here change what is bound to the page.
        /// </summary>
        public ObservableCollection<ColorSections> ColorSections
        {
            get { return mMainPage.ColorSections; }
        }
        public ICommand ShowMoreInfoCommand { get; }
        /// <summary>
        /// Section number (starting at 1) mapped to copies of that section's points. It is sorted
        /// so that iteration follows section order.
        /// </summary>
        public SortedDictionary<int, List<StichPoint>> SectionsDictionary { get; private set; } = new SortedDictionary<int, List<StichPoint>>();
        /// <summary>
        /// The loaded design in file order. An empty list means no design is loaded.
        /// </summary>
        public List<StichPoint> stichPoints = new List<StichPoint>();
        /// <summary>
        /// One color per section in section order, filled by AddColorSections and passed to the DST
        /// export.
        /// </summary>
        public List<Color> stichColors = new List<Color>();
        
        // PAN GESTURE VARIABLES ******************
        PointF _imagePosition = new PointF { X = 0f, Y = 0f };
        /// <summary>
        /// Pan gesture totals (cumulative since the gesture started), current and previous; their
        /// difference is the step applied on each update.
        /// </summary>
        PointF _imagePrevPosition = new PointF { X = 0f, Y = 0f };
        
        /// <summary>
        /// Its token is passed to the file save and to the export toast.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Finds the page controls by name, then creates the model and then the drawing helper. The
        /// helper reads m_Viewer2D, which needs mMainPage to exist first. It copies the settings'
        /// edge-drawing option now and again whenever the settings page closes, starts the blink
        /// timer, and finally resets the view, which needs zoomSlider.
        /// </summary>
        public MainPageViewModel(BelvoFen.GUI.Viwes.MainPage _mMainPageDlg)
        {
            mMainPageDlg = _mMainPageDlg;

            if (mMainPageDlg != null)
            {
                // FindByName returns null when no element has that name, and the "as" cast gives
                // null when the element has a different type.
                gdc = mMainPageDlg.FindByName("gdc") as Microsoft.Maui.Controls.GraphicsView;
                zoomSlider = mMainPageDlg.FindByName("mSlider") as Microsoft.Maui.Controls.Slider;
                DesignInfoCtrl = mMainPageDlg.FindByName("DesignInfoCtrl") as Microsoft.Maui.Controls.Border; 
            }

            mMainPage = new BelvoFen.Classes.Models.MainPage();
            // Must come after mMainPage is created, because m_Viewer2D reads mMainPage.mViewer2D.
            mStichPoints = new StichPointsGDI(gdc, m_Viewer2D);

            m_Viewer2D.mGUICtrl = gdc;
            m_Viewer2D.OptimizeEdgeDrawing = mMainPageDlg.mSettingsDlg.OptimizeEdgeDrawing;
            // The dialog's switches are read when it closes, after the user has changed them.
            mMainPageDlg.mSettingsDlg.Disappearing += (s, e) => m_Viewer2D.OptimizeEdgeDrawing = mMainPageDlg.mSettingsDlg.OptimizeEdgeDrawing;

                // The timer comes from the application dispatcher, so its ticks run on the UI
                // thread and may invalidate gdc.
                _timer = Application.Current.Dispatcher.CreateTimer();
                _timer.Interval = TimeSpan.FromSeconds(1);
                _timer.Tick += OnTimerTick;
                _timer.Start();

            SetDefalutValues();
        }

        /// <summary>
        /// Kept as a field for the life of the view model. bIsRunning records whether the current
        /// pan gesture has had its first Running update.
        /// </summary>
        private readonly IDispatcherTimer _timer;
        bool bIsRunning = false;
        /// <summary>
        /// When the setting is off, hides the design box once (if it is showing) and redraws.
        /// Otherwise, while a design is loaded, flips its visibility every second, giving one
        /// second on and one second off.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            if (mMainPageDlg.mSettingsDlg.ShowDesignBox == false)
            {
                if (m_Viewer2D.IsToggleBoxVisibile())
                {
                    m_Viewer2D.SetToggleBoxVisibile(false);
                    gdc.Invalidate();
                }

                return;
            }

            if (stichPoints.Count() == 0)
                return;

            m_Viewer2D.ToggleBoxVisibility();
            gdc.Invalidate();
        }

        /// <summary>
        /// Returns the view to scale 1, origin (0,0) and zoom 0.5. It rebuilds the slider as range
        /// 0–20 at value 10 and hides the points. It runs from every handler that finds no design,
        /// and also on each load and recenter.
        /// </summary>
        public void SetDefalutValues()
        {
            mscale = 1.0f;
            m_fWindowOrgX = 0;
            m_fWindowOrgY = 0;

            zoom = 0.5f;

            originX = 0;
            originY = 0;

            nSliderRange = 20;
            nSliderRangeScale = 10;

            _imagePosition = new PointF { X = 0f, Y = 0f };
            _imagePrevPosition = new PointF { X = 0f, Y = 0f };

            // The page's slider handler is detached while Minimum, Maximum and Value are set, so
            // these changes are not taken as user zoom steps.
            zoomSlider.ValueChanged -= mMainPageDlg.Slider_ValueChanged;
            zoomSlider.Minimum = 0;
            zoomSlider.Maximum = nSliderRange;
            zoomSlider.Value = nSliderRange / 2.0;
            // Keeps the next user move compared against the new midpoint instead of an old
            // position.
            sliderPrevPos = zoomSlider.Value;
            zoomSlider.ValueChanged += mMainPageDlg.Slider_ValueChanged;
           
            showPoints = false;
            m_Viewer2D.ShowPoints(false);
        }

        /// <summary>
        /// Pushes the same settings page instance each time. Its Disappearing handler, hooked in
        /// the constructor, re-reads the edge option after the user returns.
        /// </summary>
        public async void OnSettingsClicked(object sender, EventArgs e)
        {
            await mMainPageDlg.Navigation.PushAsync(mMainPageDlg.mSettingsDlg);
        }

        /// <summary>
        /// Applies one zoom step about the view center for any change. The direction comes from
        /// comparing the slider with its previous position, so a move from 10 to 13 zooms exactly
        /// as much as a move from 10 to 11.
        /// </summary>
        public void OnZoomSliderValueChanged(double value)
        {
            if(stichPoints.Count() > 0)
            {
                CalcNewDistance((zoomSlider.Value > sliderPrevPos) ? true : false, false, new CPoint(0, 0));
                mStichPoints.RecalcPoints(m_fWindowOrgX, m_fWindowOrgY, mscale, true);
            }
            // Updated even with no design loaded, so the next comparison starts from the current
            // position.
            sliderPrevPos = zoomSlider.Value;
        }

        /// <summary>
        /// Only the sign of the delta matters: a positive delta scales with scaleup true, about the
        /// pointer. A scale above 100 or below 0.00001 (or no design) resets the whole view instead
        /// of zooming.
        /// </summary>
        public void OnPointerWheelChanged(Point mPointerPoint, int MouseWheelDelta)
        {
            if (stichPoints.Count() == 0 || mscale > 100 || mscale < 0.00001)
            {
                SetDefalutValues();
                return;
            }

            // Truncates the pointer to whole pixels. CalcNewDistance later subtracts the view's
            // bounds offset from this point.
            CPoint pt = new CPoint((long)mPointerPoint.X, (long)mPointerPoint.Y);
            CalcNewDistance(MouseWheelDelta > 0 ? true : false, true, pt);
            mStichPoints.RecalcPoints(m_fWindowOrgX, m_fWindowOrgY, mscale, true);
        }

        /// <summary>
        /// Each Running update becomes one wheel step. A pinch scale below 1 maps to −1, and
        /// anything else maps to +1. Setting pinch around the call makes CalcNewDistance use the
        /// 0.8 pinch factor.
        /// </summary>
        public void OnZoomTouchPadPinch(PinchGestureUpdatedEventArgs e)
        {
            pinch = true;

            switch (e.Status)
            {
                default:
                    break;
                case GestureStatus.Running:
                    var scale = e.Scale;
                    var center = e.ScaleOrigin;
                    // ScaleOrigin is proportional to the view (0 to 1), so it is multiplied by the
                    // view size to get pixels. For example, 0.5 on an 800-wide view gives x = 400.
                    center.X *= gdc.Width;
                    center.Y *= gdc.Height;
                    OnPointerWheelChanged(center, scale < 1 ? -1 : 1);
                    break;
            }

            pinch = false;
        }

        public void OnPointerDoubleTapped(object sender, DoubleTappedEventArgs e)
        {
            if (e.PointerArgs != null)
            {
                Point touchPoint = e.PointerArgs.GetPosition(gdc).Value;
                // The hit test result is shifted to a 1-based section ID, so a result of −1
                // becomes 0 and the tap is ignored.
                int sectionID = m_Viewer2D.HitPointTest(touchPoint)+1;
                if (sectionID > 0 )
                {
                    // Guards the lookup so that an ID beyond the current sections does nothing.
                    if(sectionID-1 < ColorSections.Count)
                    {
                        Color mSectionColor = ColorSections[sectionID - 1].SectionColor;
                        mMainPageDlg.SectionTabItemCtr_OnSectionColorPick(sectionID, mSectionColor);
                    }
                }
            }
        }

        /// <summary>
        /// With the setting off, clears a visible crosshair once and redraws. With it on, moves 1
        /// to 9 only count, and the tenth move draws the crosshair at that point and resets the
        /// counter.
        /// </summary>
        void DrawCrossHair(Point point)
        {
            if(mMainPageDlg.mSettingsDlg.ShowCrossHairs == false)
            {
                if(m_Viewer2D.bDrawCrossHairs == true)
                {
                    m_Viewer2D.bDrawCrossHairs = false;
                    gdc.Invalidate();
                }

                return;
            }

            nDrawCrossHair++;

            if (nDrawCrossHair == 10)
            {
                nDrawCrossHair = 0;
                m_Viewer2D.CrossHairPoint = point;
                m_Viewer2D.bDrawCrossHairs = true;
                gdc.Invalidate();
            }

        }

        /// <summary>
        /// Converts the position into view-relative pixels by subtracting the bounds origin. While
        /// panning, it adds the step since the previous event to the window origin and the drawing
        /// padding. Otherwise it feeds the crosshair.
        /// </summary>
        public void OnPointerMoved(PointerEventArgs e)
        {
            if (stichPoints.Count() == 0)
            {
                SetDefalutValues();
                return;
            }

            Point point = e.GetPosition(gdc).Value;
            var bounds = gdc.Bounds;

            CPoint mTouchPoint = new CPoint((int)point.X, (int)point.Y);
            Point newTapPoint = new Point(mTouchPoint.x - bounds.X, mTouchPoint.y - bounds.Y);
            mTouchPoint.x = (long)newTapPoint.X; mTouchPoint.y = (long)newTapPoint.Y;

            if (pan)
            {
                currentMouse = mTouchPoint;

                // Example: prevMouse (100,50) and current (112,45) give a step of originX 12 and
                // originY −5.
                originX = (int)(currentMouse.x - prevMouse.x);
                originY = (int)(currentMouse.y - prevMouse.y);

                m_fWindowOrgX += originX;
                m_fWindowOrgY += originY;

                if(stichPoints.Count() > 0)
                {
                    mStichPoints.ChangePadding(originX, originY, true);
                }

                // Makes each step relative to the previous event rather than to the press point,
                // so steps are not added twice.
                prevMouse = mTouchPoint;
            }
            else
            {
                Point crossHairPoint = e.GetPosition(gdc).Value;
                DrawCrossHair(crossHairPoint);
            }
        }

        public void OnPointerEntered(PointerEventArgs e)
        {
            // Clears any drag state when the pointer enters, so a drag that left the view does not
            // continue.
            pan = false;
        }

        public void OnPointerExited(PointerEventArgs e)
        {
            pan = false;
        }

        /// <summary>
        /// Starts a mouse drag. current and prev are both set to the press point, so the first
        /// move's step is measured from the press.
        /// </summary>
        public void OnPointerPressed(PointerEventArgs e)
        {

            if (stichPoints.Count() == 0)
            {
                SetDefalutValues();
                return;
            }

            Point point = e.GetPosition(gdc).Value;
            var bounds = gdc.Bounds;
           
            CPoint mTouchPoint = new CPoint((int)point.X, (int)point.Y);
            Point newTapPoint = new Point(mTouchPoint.x - bounds.X, mTouchPoint.y - bounds.Y);
            mTouchPoint.x = (long)newTapPoint.X; mTouchPoint.y = (long)newTapPoint.Y;

            currentMouse = mTouchPoint;
            prevMouse = mTouchPoint;

            pan = true;
        }

        /// <summary>
        /// Ends the drag. prevMouse is set to the release point, in the same view-relative pixels
        /// as the other handlers.
        /// </summary>
        public void OnPointerReleased(PointerEventArgs e)
        {
            if (stichPoints.Count() == 0)
            {
                SetDefalutValues();
                return;
            }

            Point point = e.GetPosition(gdc).Value;
            var bounds = gdc.Bounds;

            CPoint mTouchPoint = new CPoint((int)point.X, (int)point.Y);
            Point newTapPoint = new Point(mTouchPoint.x - bounds.X, mTouchPoint.y - bounds.Y);
            mTouchPoint.x = (long)newTapPoint.X; mTouchPoint.y = (long)newTapPoint.Y;

            pan = false;
            prevMouse = mTouchPoint;
        }


        /// <summary>
        /// Turns the gesture's cumulative TotalX/TotalY into per-update steps. For example, totals
        /// (5,0), (12,3), (20,3) apply steps (5,0), (7,3), (8,0) to the padding and the window
        /// origin. Started and Completed zero both positions and clear bIsRunning so that the next
        /// gesture starts fresh. Clearing pan on exit also stops any mouse drag.
        /// </summary>
        public void OnPanRecogninzed(object sender, Microsoft.Maui.Controls.PanUpdatedEventArgs e)
        {
            if (stichPoints.Count() == 0)
            {
                SetDefalutValues();
                return;
            }

            pan = true;

            if (pan)
            {
                switch (e.StatusType)
                {
                    case GestureStatus.Started:
                        _imagePrevPosition.X = _imagePosition.X = 0;
                        _imagePrevPosition.Y = _imagePosition.Y = 0;
                        bIsRunning = false;
                        break;
                    case GestureStatus.Running:
                        {

                            if (bIsRunning == false)
                            {
                                // The first Running update applies the full totals, because
                                // nothing has been applied yet in this gesture.
                                _imagePrevPosition.X = _imagePosition.X = (float)e.TotalX;
                                _imagePrevPosition.Y = _imagePosition.Y = (float)e.TotalY;

                                bIsRunning = true;

                                if (stichPoints.Count() > 0)
                                {
                                    mStichPoints.ChangePadding(_imagePosition.X, _imagePosition.Y, true);
                                }

                                m_fWindowOrgX += _imagePosition.X;
                                m_fWindowOrgY += _imagePosition.Y;

                            }
                            else
                            {
                                _imagePosition.X = (float)e.TotalX;
                                _imagePosition.Y = (float)e.TotalY;

                                float xOffset = _imagePosition.X - _imagePrevPosition.X;
                                float yOffset = _imagePosition.Y - _imagePrevPosition.Y;

                                if (stichPoints.Count() > 0)
                                {
                                    mStichPoints.ChangePadding(xOffset, yOffset, true);
                                }

                                m_fWindowOrgX += xOffset;
                                m_fWindowOrgY += yOffset;

                                // Stores the totals just applied, so the next update moves only by
                                // the difference.
                                _imagePrevPosition.X = _imagePosition.X;
                                _imagePrevPosition.Y = _imagePosition.Y;
                            }
                            break;
                        }

                    case GestureStatus.Completed:
                        _imagePrevPosition.X = _imagePosition.X = 0;
                        _imagePrevPosition.Y = _imagePosition.Y = 0;
                        bIsRunning = false;
                        break;
                   
                }
            }

            pan = false;
        }

        /// <summary>
        /// The index is the item's position in the toolbar list. Indices 0 to 7 are mapped, and any
        /// other index is ignored.
        /// </summary>
        public void ToolBarCommandHandler(object sender, int index)
        {
            switch (index)
            {
                default:
                    break;

                case 0:
                    OnOpen();
                    break;

                case 1:
                    OnExport();
                    break;

                case 2:
                    OnSettingsClicked(null,null);
                    break;

                case 3:
                    mMainPageDlg.OnAboutThreadsClicked(mMainPageDlg, null);
                    break;

                case 4:
                    CenterAllZoom();
                    break;

                case 5:
                    OnZoomIn();
                    break;

                case 6:
                    OnZoomOut();
                    break;

                case 7:
                    OnShowPoints();
                    break;
            }
        }

        public void OnFileMenuOpenClicked(EventArgs e)
        {
            OnOpen();
        }

        public void OnFileMenuSaveAsClicked(EventArgs e)
        {
            OnSaveAs();
        }

        public void OnFileMenuExportClicked(EventArgs e)
        {
            OnExport();
        }

        /// <summary>
        /// Rebuilds the section list from SectionsDictionary. A section with key k takes
        /// colors[k−1], and IDs 1..n follow the sorted key order. Each section gets its own
        /// Viewer2DSections built from its copied points.
        /// </summary>
        void AddColorSections(List<Color> colors)
        {
            ColorSections.Clear();
            stichColors.Clear();

            // With more sections than colors, both lists stay empty, and colors[kvp.Key−1] is
            // never read out of range.
            if (SectionsDictionary.Count > colors.Count)
                return;

            int nSecitionCount = 0;
            foreach (var kvp in SectionsDictionary)
            {
                nSecitionCount++;
                var sectionPoints = kvp.Value;
                // Example: three sections and a four-color list use colors[0], colors[1] and
                // colors[2].
                Color pColor = colors[kvp.Key-1];
                stichColors.Add(pColor);

                var colorSection = new ColorSections { SectionId = nSecitionCount, Rotate = 0 , Text = $"color {nSecitionCount}", SectionColor = pColor, StichMode = sectionStichMode, MViewer2DSections = new NViewer2D.Viewer2DSections(sectionPoints)}; 
                ColorSections.Add(colorSection);
            }
        }

        /// <summary>
        /// Sidebar indices 2 and 3 have no case and do nothing. Case 10 flips the stitch mode for
        /// the current sections and for sections made by later loads.
        /// </summary>
        public void SideBarCommandHandler(object sender, int index)
        {
            switch (index)
            {
                default:
                    break;

                case 0:
                    OnOpen();
                    break;

                case 1:
                    OnExport();
                    break;

                case 4:
                    OnRotationLeft();
                    break;

                case 5:
                    OnRotationRight();
                    break;

                case 6:
                    OnZoomIn();
                    break;

                case 7:
                    OnZoomOut();
                    break;

                case 8:
                    OnShowPoints();
                    break;

                case 9:
                    CenterAllZoom();
                    break;

                case 10:
                    sectionStichMode = !sectionStichMode;
                    foreach (var section in ColorSections)
                    {
                        section.StichMode = sectionStichMode;
                    }
                    break;

                case 11:
                    mMainPageDlg.OnAboutThreadsClicked(mMainPageDlg, null);
                    break;

            }
        }

        /// <summary>
        /// Builds a per-platform file filter and starts PickAndShow without awaiting it. Android
        /// accepts any type, so the suffix check in PickAndShow decides what loads. This catch
        /// covers only building the options, because PickAndShow handles its own failures.
        /// </summary>
        private void OnOpen()
        {
            try
            {
                // WinUI entries carry a leading dot and MacCatalyst entries do not.
                var customFileType =
            new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                { DevicePlatform.iOS, new[] { "com.ralbelio" } },
                { DevicePlatform.Android, new[] { "*/*" } },
                { DevicePlatform.WinUI, new[] {".dst",".jef",".dsb",".ksm",".exp",".dsz",".sst",".sew",".pcm",".emd",".inb",".plt",".shv",".pes",".csd",".hus",".u01",".xxx",
".phb",".pec",".pcs",".tap"}},
                { DevicePlatform.MacCatalyst, new[] {"dst","jef","dsb","ksm","exp","dsz","sst","sew","pcm","emd","inb","plt","shv","pes","csd","hus","u01","xxx",
"phb","pec","pcs","tap"}}
                    });

                var options = new PickOptions
                {
                    PickerTitle = "Please select an embroidary file",
                    FileTypes = customFileType
                };

                _ = PickAndShow(options);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Names the export after the loaded file with a .dst extension, so "rose.pes" becomes
        /// "rose.dst". With no file name recorded, nothing is exported.
        /// </summary>
        private void OnExport()
        {
            byte[] DSTFileBuffer = new byte[1];
            string filePath = mStichPoints.m_sFileName;

            if (filePath.Length == 0)
                return;

            string fileWithOutExt = Path.GetFileNameWithoutExtension(filePath);
            fileWithOutExt += ".dst";
            OnExportAsync(fileWithOutExt);
        }

        /// <summary>
        /// Writes the DST data into a memory stream and lets the page's file saver store it under
        /// the suggested name. EnsureSuccess throws when the save failed or was cancelled, so both
        /// cases end in the catch. The streams are closed on either path.
        /// </summary>
        private async void OnExportAsync(string filename)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream, Encoding.ASCII);

            try
            {

                // The stream is passed by ref, so the exporter may replace it, and the saver
                // receives whatever it holds afterward.
                DSTExport.SaveDSTFile(filename, ref stream, stichPoints, stichColors);

                var fileSaverResult = await mMainPageDlg.fileSaver.SaveAsync(filename, stream, cancellationTokenSource.Token);
                fileSaverResult.EnsureSuccess();

                stream.Close();
                writer.Close();

                // The toast shows the path the saver reports, which may differ from the suggested
                // name.
                await Toast.Make($"File Exported: " + fileSaverResult.FilePath, CommunityToolkit.Maui.Core.ToastDuration.Short).Show(cancellationTokenSource.Token);
            }

            catch (Exception ex)
            {
                // Every failure is logged, including a cancelled save.
                Console.WriteLine("Error saving file: " + ex.Message);
                // A cancelled save dialog is the user's choice; any other failure is shown.
                if (ex is not OperationCanceledException)
                    _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be exported. " + ex.Message, "OK");
                stream.Close();
                writer.Close();
            }
        }

        private void OnSaveAs()
        {
            // Only shows a notice; no document is written.
            _ = Application.Current.MainPage.DisplayAlert("Information", "Save As Document - Under Construction TordaVio LTD.", "OK");
        }

        private async void OnSaveAsAsync(string filename, Stream stream)
        {
        }

#nullable enable

        /// <summary>
        /// Splits the points into runs of equal color, one section per run. For example, colors A A
        /// B B A give sections 1:[A,A], 2:[B,B], 3:[A]. Each point is copied, so section lists do
        /// not share objects with the input list. An empty input returns before the dictionary is
        /// cleared, so the previous sections remain.
        /// </summary>
        public void GenerateStichSectionsData(List<StichPoint> pointList)
        {
            if (pointList.Count == 0)
                return;

            SectionsDictionary.Clear();

            // Starting from the first point's color means the first point never counts as a
            // change, so no empty section is created.
            Color lastColor = pointList[0].pointColor;

            List<StichPoint> tmpPoints = new List<StichPoint>();
            int sectionNumber = 1;

            for (int n = 0; n < pointList.Count; n++)
            {
                Color currentColor = pointList[n].pointColor;
                if (currentColor != lastColor)
                {
                    if (!SectionsDictionary.ContainsKey(sectionNumber))
                    {
                        // The post-increment stores the run under the current number and then
                        // moves to the next free number.
                        SectionsDictionary.Add(sectionNumber++, new List<StichPoint>(tmpPoints));

                    }
                    else
                    {
                        SectionsDictionary[sectionNumber].AddRange(tmpPoints);
                    }
                    tmpPoints = new List<StichPoint>();
                    lastColor = currentColor;
                }

                // A fresh StichPoint per point, so later recoloring of stichPoints does not alter
                // the section lists.
                StichPoint st = new StichPoint(pointList[n].x, pointList[n].y, pointList[n].pointType, pointList[n].pointColor,pointList[n].colorMapIndex);
                tmpPoints.Add(st);
            }

            // add the last section.
            if (tmpPoints.Any())
            {
                // combine with all the rest
                if (SectionsDictionary.ContainsKey(sectionNumber))
                {
                    SectionsDictionary[sectionNumber].AddRange(tmpPoints);
                }
                else
                {
                    // The final run is stored without copying the list, because tmpPoints is not
                    // reused afterward.
                    SectionsDictionary.Add(sectionNumber, tmpPoints);
                }
            }
        }

        /// <summary>
        /// nSectionIndex is zero-based. The method walks stichPoints counting color changes the
        /// same way GenerateStichSectionsData does, recolors the points of the matching run in
        /// place, and stops at the next run. For example, colors A A B C with index 1 recolor only
        /// the B point. The viewer's color table then gets the new color and the view is redrawn.
        /// </summary>
        public void UpdateSectionColor(int nSectionIndex, Microsoft.Maui.Graphics.Color SectionColor)
        {
            if (stichPoints.Count == 0)
                return;

            Color lastColor = stichPoints[0].pointColor;
            int nIndex = 0;

            for (int n = 0; n < stichPoints.Count; n++)
            {
                // The comparison uses the original color saved in lastColor, so recoloring earlier
                // points of the run does not shift the count.
                Color currentColor = stichPoints[n].pointColor;
                if (currentColor != lastColor)
                {
                    nIndex++;
                    lastColor = currentColor;
                }

                if (nIndex == nSectionIndex)
                {
                    stichPoints[n].pointColor = SectionColor;
                }

                if (nIndex > nSectionIndex)
                    break;
            }
            // The viewer's section color table uses the same zero-based index.
            m_Viewer2D.SectionsColors[nSectionIndex] = SectionColor;
            gdc.Invalidate();
        }

#nullable disable

        /// <summary>
        /// Lets the user pick a file and chooses an importer by comparing the end of the file name,
        /// ignoring case. An importer that yields no points, or an unmatched name, shows a message
        /// and leaves the current design unchanged. On success it replaces the design, resets the
        /// view, rebuilds the sections and slider, and updates the info line. It returns the picker
        /// result (null when the picker is cancelled), or null after an exception.
        /// </summary>
        public async Task<FileResult> PickAndShow(PickOptions options)
        {
            try
            {
                var result = await FilePicker.Default.PickAsync(options);
                if (result != null)
                {
                    List<StichPoint> pointsList = new List<StichPoint>();
                    List<Color> colorsList = new List<Color>();

                    // Each branch follows the same pattern: the importer fills both lists through
                    // ref, and an empty point list stops the load.
                    if (result.FileName.EndsWith("dst", StringComparison.OrdinalIgnoreCase))
                   
                    {
                        BelvoFen.Classes.Import.DSTImport.LoadDSTFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("jef", StringComparison.OrdinalIgnoreCase))
                    {

                        BelvoFen.Classes.Import.JEFImport.LoadJEFFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("dsb", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.DSBImport.LoadDSBFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("ksm", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.KSMImport.LoadKSMFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("exp", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.EXPImport.LoadEXPFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("dsz", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.DSZImport.LoadDSZFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("sst", StringComparison.OrdinalIgnoreCase))
                    {
                       
                        BelvoFen.Classes.Import.SSTImport.LoadSSTFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("sew", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.SEWImport.LoadSEWFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("pcm", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.PCMImport.LoadPCMFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("emd", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.EMDImport.LoadEMDFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("inb", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.INBImport.LoadINBFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("plt", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.PLTImport.LoadPLTFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("shv", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.SHVImport.LoadSHVFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("pes", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.PESImport.LoadPESFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("csd", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.CSDImport.LoadCSDFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("hus", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.HUSImport.LoadHUSFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            // This format reports its empty result with its own notice instead of
                            // the damaged-file message.
                            _ = Application.Current.MainPage.DisplayAlert("Information", "Load Husqavarna Embroidery File - Under Construction TordaVio LTD.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("u01", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.U01Import.LoadU01File(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("xxx", StringComparison.OrdinalIgnoreCase))
                    {
                   
                        BelvoFen.Classes.Import.XXXImport.LoadXXXFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("phb", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.PHBImport.LoadPHBFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("pec", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.PECImport.LoadPECFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("pcs", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.PCSImport.LoadPCSFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else if (result.FileName.EndsWith("tap", StringComparison.OrdinalIgnoreCase))
                    {
                        BelvoFen.Classes.Import.TAPImport.LoadTAPFile(result.FullPath, ref pointsList, ref colorsList);
                        if (pointsList.Count() == 0)
                        {
                            _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                            return result;
                        }
                    }
                    else
                    {
                        _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                        return result;
                    }

                    // The file name is kept for naming the export, and the extension is taken from
                    // the full path.
                    mStichPoints.m_sFileName = result.FileName;
                    mStichPoints.m_sFileExt = Path.GetExtension(result.FullPath);

                    SetDefalutValues();
                    mMainPageDlg.colorPickerPanelClose();
                    mMainPageDlg.ColorSectionBorder.Opacity = 1;
                    // Sections are built from the freshly imported points before stichPoints is
                    // replaced.
                    if (colorsList != null)
                    {
                        GenerateStichSectionsData(pointsList);
                        AddColorSections(colorsList);
                    }

                    // Clear and AddRange keep the same list object, so existing references to
                    // stichPoints see the new design.
                    stichPoints.Clear();
                    stichPoints.AddRange(pointsList);
                    showPoints = false;

                    m_Viewer2D.ShowPoints(false);
                    mStichPoints.ColorSections = ColorSections;
                    mStichPoints.ResetRotation();
                    // After the reset the layout starts from zoom 0.5 and origin (0,0). It returns
                    // area and def_scale.
                    mStichPoints.DrawingData(stichPoints, zoom, originX, originY, out area, out def_scale);

                    if (mMainPageDlg.ColorSectionVisible == false)
                        mMainPageDlg.colorSectionHideBtn_Clicked(null, null);

                    // Example: def_scale 1.5 gives (int)(30 + 10 − 0.1) = 39, so the slider spans
                    // 0–39 and starts at 19.5. A def_scale of 1 gives 29.
                    nSliderRange = (int)((20 * def_scale + nSliderRangeScale) - 0.1);

                    zoomSlider.ValueChanged -= mMainPageDlg.Slider_ValueChanged;
                    zoomSlider.Minimum = 0;
                    zoomSlider.Maximum = nSliderRange;
                    zoomSlider.Value = nSliderRange / 2.0;
                    sliderPrevPos = zoomSlider.Value;
                    zoomSlider.ValueChanged += mMainPageDlg.Slider_ValueChanged;

                    var bounds = gdc.Bounds;

                    // Records the current view size as the page's minimum and current size for its
                    // own resizing logic.
                    mMainPageDlg.MinWidth = bounds.Width;
                    mMainPageDlg.MinHeight = bounds.Height;
                    mMainPageDlg.currentWidth = mMainPageDlg.MinWidth;
                    mMainPageDlg.currentHeight = mMainPageDlg.MinHeight;
                    ShowDesignInfo();
                    RedrawSectionMac();
                }
                return result;
            }
            catch (Exception)
            {
                _ = Application.Current.MainPage.DisplayAlert("Information", "The file could not be opened. It appears to be damaged or corrupted. Please try another file.", "OK");
                return null;
            }
        }

        /// <summary>
        /// After three seconds, gives each section's viewer a color rebuilt from its hex form.
        /// Passing false to ToArgbHex leaves out the alpha, so the result is opaque.
        /// </summary>
        private async void RedrawSectionMac()
        {
            await Task.Delay(3000);
            foreach (var section in ColorSections)
            {
                Color sectionColor = Color.FromArgb(section.SectionColor.ToArgbHex(false));
                section.MViewer2DSections.SectionColor = sectionColor;
            }
        }

        /// <summary>
        /// Fills a DesignInfo through the drawing helper and builds a one-line summary. The label
        /// is updated only when the border has content, and the cast requires that content to be a
        /// Label.
        /// </summary>
        private void ShowDesignInfo()
        {
            DesignInfo mDesignInfo = new DesignInfo();
            mStichPoints.GetDesignInfo(mDesignInfo);
            strDesignInfo = $"   Design: {mDesignInfo.designName}    |"
            + $" Design Size: {mDesignInfo.designWidth} x {mDesignInfo.designHeight}   |"
            + $" Stitches: {mDesignInfo.pointCount}   |"
            + $" Colors: {mDesignInfo.colorCount}";
            if (DesignInfoCtrl.Content != null)
            {
                ((Label)DesignInfoCtrl.Content).Text = strDesignInfo;
            }
        }

        /// <summary>
        /// Lays the design out again with the default view and no rotation, then resizes the slider
        /// the same way a load does. With no design it only resets.
        /// </summary>
        private void CenterAllZoom()
        {
            if (stichPoints.Count() == 0)
            {
                SetDefalutValues();
                return;
            }

            SetDefalutValues();
            
            mStichPoints.ResetRotation();
            mStichPoints.DrawingData(stichPoints, zoom, originX, originY, out area, out def_scale);

            nSliderRange = (int)((20 * def_scale + nSliderRangeScale) - 0.1);

            zoomSlider.ValueChanged -= mMainPageDlg.Slider_ValueChanged;
            zoomSlider.Minimum = 0;
            zoomSlider.Maximum = nSliderRange;
            zoomSlider.Value = nSliderRange / 2.0;
            sliderPrevPos = zoomSlider.Value;
            zoomSlider.ValueChanged += mMainPageDlg.Slider_ValueChanged;
        }

        private void OnRotationLeft()
        {
            if (stichPoints.Count() == 0)
            {
                SetDefalutValues();
                return;
            }

            // Left
            mStichPoints.RotatePoints(false);
        }

        private void OnRotationRight()
        {
            if (stichPoints.Count() == 0)
            {
                SetDefalutValues();
                return;
            }

            // Right
            mStichPoints.RotatePoints(true);
        }

        /// <summary>
        /// Straight-line distance. For example, (0,0) to (3,4) gives 5.
        /// </summary>
        private float GetDistance(float point1X, float point1Y, float point2X, float point2Y)
        {
            return (float)Math.Sqrt(((point2X - point1X) * (point2X - point1X)) + ((point2Y - point1Y) * (point2Y - point1Y)));
        }

        /// <summary>
        /// Performs one zoom step. The target is the pointer (for wheel input) or the view center,
        /// and mscale is scaled by the step factor. The window origin then moves along the line to
        /// the target. Example: origin (0,0), target (100,0), scale-up, factor 0.775: distance 100,
        /// newDistance ≈ 129.03, so the origin moves to ≈ (−29.03, 0) and mscale goes from 1 to
        /// 0.775. Scaling down instead gives newDistance 77.5, origin (22.5, 0) and mscale ≈ 1.290.
        /// </summary>
        private void CalcNewDistance(bool scaleup, bool wheel, CPoint inPt)
        {
            // Works on a copy so the caller's point is unchanged.
            CPoint pt = new CPoint(inPt);
            var bounds = gdc.Bounds;

            if (wheel)
            {
                // Wheel and pinch points arrive in the same frame as the pointer handlers' raw
                // positions, so the bounds offset is removed here.
                Point newLocation = new Point(pt.x - bounds.X, pt.y - bounds.Y);
                pt.x = (long)newLocation.X; pt.y = (long)newLocation.Y;
            }

            // Non-wheel steps use the view center, so the slider and the zoom buttons always zoom
            // about the middle of the view.
            float tox = wheel ? pt.x : (float)bounds.Width / 2.0f;
            float toy = wheel ? pt.y : (float)bounds.Height / 2.0f;

            float distance = 0.0f;
            float newDistance = 0.0f;

            float fromx = m_fWindowOrgX;
            float fromy = m_fWindowOrgY;

            distance = GetDistance(fromx, fromy, tox, toy);

            if (scaleup)
            {
                mscale *= pinch ? zoomAmountPinch : zoomAmount;
            }
            else
            {
                mscale /= pinch ? zoomAmountPinch : zoomAmount;
            }

            // distance - newDistance is how far the origin slides toward the target. The slide is
            // negative on scaleup, which moves the origin away from the target.
            newDistance = scaleup ? distance / (pinch ? zoomAmountPinch : zoomAmount) : distance * (pinch ? zoomAmountPinch : zoomAmount);

            float dirX = tox - fromx;
            float dirY = toy - fromy;
            // dirX and dirY become the unit direction from the origin to the target. A target
            // on the origin leaves them zero, so the origin stays where it is.
            if (distance > 0)
            {
                dirX /= distance;
                dirY /= distance;
            }

            m_fWindowOrgX = fromx + (dirX * (distance - newDistance));
            m_fWindowOrgY = fromy + (dirY * (distance - newDistance));
        }

        /// <summary>
        /// Moves the slider up by one with its handler detached, so the slider does not add a
        /// second zoom step, then zooms one step about the view center. The slider keeps its value
        /// within its range, but the zoom step still runs when it is already at the maximum.
        /// </summary>
        private void OnZoomIn()
        {
            if (stichPoints.Count() == 0)
            {
                SetDefalutValues();
                return;
            }

            zoomSlider.ValueChanged -= mMainPageDlg.Slider_ValueChanged;
            zoomSlider.Value = zoomSlider.Value + 1;
            sliderPrevPos = zoomSlider.Value;
            zoomSlider.ValueChanged += mMainPageDlg.Slider_ValueChanged;

            CalcNewDistance(true, false, new CPoint(0, 0));
            mStichPoints.RecalcPoints(m_fWindowOrgX, m_fWindowOrgY, mscale, true);
        }

        /// <summary>
        /// Mirror of OnZoomIn: moves the slider down by one without its handler, then zooms one
        /// step out about the center.
        /// </summary>
        private void OnZoomOut()
        {
            if (stichPoints.Count() == 0)
            {
                SetDefalutValues();
                return;
            }

            zoomSlider.ValueChanged -= mMainPageDlg.Slider_ValueChanged;
            zoomSlider.Value = zoomSlider.Value - 1;
            sliderPrevPos = zoomSlider.Value;
            zoomSlider.ValueChanged += mMainPageDlg.Slider_ValueChanged;

            CalcNewDistance(false, false, new CPoint(0, 0));
            mStichPoints.RecalcPoints(m_fWindowOrgX, m_fWindowOrgY, mscale, true);

        }


        /// <summary>
        /// Flips point display in the flag and in the viewer, then redraws through RecalcPoints
        /// with the current origin and scale.
        /// </summary>
        public void OnShowPoints() 
        {
            if (stichPoints.Count() == 0)
            {
                SetDefalutValues();
                return;
            }

            if (showPoints == true)
            {
                showPoints = false;
                m_Viewer2D.ShowPoints(false);
            }
            else
            {
                showPoints = true;
                m_Viewer2D.ShowPoints(true);
            }
            mStichPoints.RecalcPoints(m_fWindowOrgX, m_fWindowOrgY, mscale, true);
        }

        /// <summary>
        /// SectionId is 1-based. It sets the section's bound color and viewer color, then recolors
        /// the matching run using the zero-based index.
        /// </summary>
        public void colorPickerPanel_OnColorPick(object sender, BelvoFen.GUI.Controls.ColorSections e)
        {
            ColorSections[e.SectionId-1].SectionColor = e.SectionColor;
            ColorSections[e.SectionId - 1].MViewer2DSections.SectionColor = e.SectionColor;
            UpdateSectionColor(e.SectionId - 1, e.SectionColor);
        }

        /// <summary>
        /// Same as the event overload, and also clears the section's selection after the pick.
        /// </summary>
        public void colorPickerPanel_OnColorPick(int SectionId, Microsoft.Maui.Graphics.Color SectionColor)
        {
            ColorSections[SectionId - 1].SectionColor = SectionColor;
            ColorSections[SectionId - 1].MViewer2DSections.SectionColor = SectionColor;
            ColorSections[SectionId - 1].MViewer2DSections.bSelected = false;
            UpdateSectionColor(SectionId - 1, SectionColor);
        }

        /// <summary>
        /// Keeps at most one section selected. For example, SectionId 2 with true selects index 1
        /// and clears all the others, while an ID outside the list clears every section.
        /// </summary>
        public void colorPickerPanel_SelectSection(int SectionId, bool bSelected)
        {
            for (int i = 0; i < ColorSections.Count; i++)
            {
                if (i != SectionId - 1)
                {
                    ColorSections[i].MViewer2DSections.bSelected = false;
                }
                else
                {
                    ColorSections[i].MViewer2DSections.bSelected = bSelected;
                }
            }
        }

        /// <summary>
        /// Sets every section's rotation to 0 when horizontal and to −90 otherwise.
        /// </summary>
        public void RotateSectionsInner(bool horizontal)
        {
            foreach (var section in ColorSections)
            {
                section.Rotate = horizontal ? 0 : -90 ;
            }
        }
    }
}
