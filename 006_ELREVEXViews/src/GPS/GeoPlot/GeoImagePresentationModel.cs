/*
 * Manages one image type's geo-referenced images as WPF controls on a map. Each image model
 * becomes a GeoImageControl that is kept in ImageControls, added to the ImageLayer panel, mirrored
 * as a thumbnail in ThumbnailLayer, and placed on the map through the current Projection. Load
 * resolves the multi-image model for the type from the container and rebuilds everything from it.
 * Prism events for survey reloads and image changes drive adds, removals, selection and reloads.
 * ImageControls is the shared state behind bounds, loaded-ness, visibility and the scale widget
 * shown in ScaleLayer.
 */
using CommunityToolkit.Mvvm.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;

using ELREVEX.Model;
using ELREVEX.Model.Analysis;

using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Unity;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    /// Encapsulates the functionality of a GeoImage, i.e. an image that has bounds in world coordinates.
    /// </summary>
    public class GeoImagePresentationModel : DependencyObject, IGeoImagePresentationModel
    {
        /// <summary>
        /// The constructor uses this to subscribe to the survey reload and image change events.
        /// </summary>
        protected readonly IEventAggregator eventAggregator;

        /// <summary>
        /// One-way bindings from this model's IsVisible and Opacity onto the image panel. They are
        /// built once in the constructor and applied again to each panel assigned to ImageLayer.
        /// </summary>
        protected Binding visibilityBinding;
        protected Binding opacityBinding;

        /// <summary>
        /// Load uses this to resolve the IMultiGeoImageModel registered under the image type's
        /// name.
        /// </summary>
        public IUnityContainer Container { get; private set; }
        /// <summary>
        /// ProjectTheImages reads this for UTM projections. It either copies the projection's zone
        /// onto each image's bounds or initialises the survey zone from the image.
        /// </summary>
        public IUtmZoneMaster Zonemaster { get; }

        #region Properties

        /// <summary>
        /// Flag that allows multiple images to be added to the view.
        /// </summary>
        public bool AllowMultipleImages { get; set; }

        /// <summary>
        /// Images and Select events of any other type are ignored. The type also picks the
        /// container registration and the scale widget layout.
        /// </summary>
        public GeoImageType ImageType { get; set; }

        #endregion Properties

        #region Constructors

        public GeoImagePresentationModel(IUnityContainer container, IEventAggregator eventAggregator, IUtmZoneMaster zonemaster)
        {
            Container = container;
            Zonemaster = zonemaster;
            this.eventAggregator = eventAggregator;
            this.ImageControls = new List<GeoImageControl>();
            // The converter maps true to Visible and false to Collapsed, so the panel follows the
            // computed IsVisible flag rather than the user's IsVisibilityDesired.
            this.visibilityBinding = new Binding(nameof(IsVisible))
            {
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = new System.Windows.Controls.BooleanToVisibilityConverter()
            };
            this.opacityBinding = new Binding(nameof(Opacity))
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            // This subscription has no thread option, so Prism runs OnSurveyLoad on the publishing
            // thread.
            this.eventAggregator
                .GetEvent<Infrastructure.Events.ReloadSurveyEvent>()
                .Subscribe(this.OnSurveyLoad);

            // The image events are marshalled to the UI thread because their handlers change WPF
            // elements.
            this.eventAggregator
                .GetEvent<Infrastructure.Events.MultiGeoImageChangedEvent>()
                .Subscribe(OnMultiGeoImageChanged, ThreadOption.UIThread);

            this.eventAggregator
                .GetEvent<Infrastructure.Events.GeoImageChangedEvent>()
                .Subscribe(OnGeoImageChanged, ThreadOption.UIThread);
        }

        #endregion Constructors

        #region Public methods

        private Panel _viewLayer;

        public Panel ImageLayer
        {
            get { return _viewLayer; }
            // The old panel is emptied and the new one is bound and filled from ImageControls.
            set
            {
                if (_viewLayer != null)
                {
                    // A WPF element can have only one visual parent, so the controls must leave
                    // the old panel before AddImagesToView can add them to the new one.
                    _viewLayer.Children.Clear();

                }

                _viewLayer = value;
                BindingOperations.SetBinding(_viewLayer, UIElement.OpacityProperty, this.opacityBinding);
                BindingOperations.SetBinding(_viewLayer, UIElement.VisibilityProperty, this.visibilityBinding);

                // Controls created while no layer was set, for example by an earlier Load, appear
                // at this point.
                AddImagesToView();
            }
        }

        public IGeoPlotView View { get; set; }

        private IMultiGeoImageModel _multiGeoImageModel;
        public IMultiGeoImageModel MultiGeoImageModel
        {
            get => _multiGeoImageModel;
            set
            {
                // Reference equality only: assigning the same instance again does not recompute
                // HasCommonScale.
                if (_multiGeoImageModel == value)
                {
                    return; // Nothing changed
                }
                _multiGeoImageModel = value;

                // A common palette on the model means every image shares one colour scale.
                this.HasCommonScale = _multiGeoImageModel.CommonPalette != null;
            }
        }

        public Palette Palette
        {
            get
            {
                // Null when no multi-image model is set or it has no common palette.
                return MultiGeoImageModel?.CommonPalette;
            }
        }

        /// <summary>
        /// Flag indicating whether all the images have the same scale, and therefore can share a common scale.
        /// </summary>
        public bool HasCommonScale
        {
            get { return (bool)GetValue(HasCommonScaleProperty); }
            set { SetValue(HasCommonScaleProperty, value); }
        }

        // DependencyProperty HasCommonScale.
        // If a common scale exists, we want to show the scale display even if more than one image is displayed.
        // Otherwise we hide it.
        public static readonly DependencyProperty HasCommonScaleProperty =
            DependencyProperty.Register("HasCommonScale", typeof(bool), typeof(GeoImagePresentationModel),
              new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnHasCommonScaleChanged)));

        // C# Widget for the HasCommonScaleProperty dependency property.
        private static void OnHasCommonScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static bridge from the dependency property system to the instance's virtual hook.
            var gipm = (GeoImagePresentationModel)d;
            bool oldHasCommonScale = (bool)e.OldValue;
            bool newHasCommonScale = gipm.HasCommonScale;
            gipm.OnHasCommonScaleChanged(oldHasCommonScale, newHasCommonScale);
        }

        /// <summary>
        /// No-op hook for derived classes.
        /// </summary>
        protected virtual void OnHasCommonScaleChanged(bool oldHasCommonScale, bool newHasCommonScale) { }

        public void RerenderAll()
        {
            // The model re-renders its images, with or without a shared scale, before Load
            // rebuilds every control from the resolved model.
            this.MultiGeoImageModel.RerenderAll(this.HasCommonScale);
            Load();
            SetScaleVisibility();
        }

        public GeoBounds Bounds
        {
            get
            {
                // Recomputed from the controls on each read.
                return GetBounds();
            }
        }

        public GeoBounds GetBounds()
        {
            // Starts from an empty GeoBounds and widens it with each control's model bounds. With
            // no controls, the default GeoBounds is returned.
            GeoBounds gb = new GeoBounds();
            foreach (GeoImageControl c in this.ImageControls)
                gb.UpdateBounds(c.Model.Bounds);

            return gb;
        }

        /// <summary>
        /// Makes a geoimage control
        /// </summary>
        /// <param name="model"></param>
        /// <returns>The new image control.</returns>
        private GeoImageControl MakeGeoImageControl(IGeoImageModel model)
        {
            // The render origin at (0,0) makes scaling pivot on the top-left corner. That is the
            // point ProjectTheImages places at the image's north-west coordinate.
            GeoImageControl result = new GeoImageControl()
            {
                RenderTransformOrigin = new Point(0.0, 0.0),
                Model = model,
                Width = model.ImageWidth,
                Height = model.ImageHeight
            };
            // Registering here is what counts the control for bounds, visibility and projection.
            // Putting it on the panel is the caller's job.
            this.ImageControls.Add(result);

            return result;
        }

        /// <summary>
        /// Adds the ImageControls to the View.
        /// </summary>
        public void AddImagesToView()
        {
            // With no panel yet the controls stay only in ImageControls, and the ImageLayer setter
            // adds them later.
            if (this.ImageLayer == null)
                return; // not initialized yet.

            // Any existing child, even a single control, stops the whole add. This relies on the
            // panel starting empty.
            if (this.ImageLayer.Children.Count > 0)
                return; // Already loaded.

            foreach (GeoImageControl imageCtl in this.ImageControls)
            {
                this.ImageLayer.Children.Add(imageCtl);
            }
        }

        public bool IsLoaded
        {
            get
            {
                // False for an empty list. True as soon as one control has an image source.
                return this.ImageControls.Any(ic => ic.Source != null);
            }
        }

        public int ImageCount
        {
            get
            {
                return ImageControls?.Count ?? 0;
            }
        }

        private List<GeoImageControl> ImageControls { get; set; }

        #endregion Public methods

        #region Visibility

        // Projection

        private IProjection projection;
        public IProjection Projection
        {
            get => projection;
            set
            {
                // The handler is detached from the previous projection so its later changes no
                // longer move these images.
                if (projection != null)
                    projection.PropertyChanged -= Projection_PropertyChanged;

                projection = value;

                // Setting null leaves the images at their last positions.
                if (projection != null)
                {
                    projection.PropertyChanged += Projection_PropertyChanged;
                    ProjectTheImages();
                }
            }
        }

        // Method to handle changes in the Projection object
        public void Projection_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only scale and origin changes move the images. Other property changes are ignored.
            if (e.PropertyName == nameof(Projection.Scale) || e.PropertyName == nameof(Projection.Origin))
            {
                // React to changes in Scale or Origin

                ProjectTheImages();
            }
        }

        /// <summary>
        /// Each control that has a source is scaled to the projection's meters per pixel and placed
        /// at the canvas coordinates of its bounds' north-west corner. Controls without a source
        /// are skipped.
        /// </summary>
        private void ProjectTheImages()
        {
            if (this.Projection == null)
                return;

            foreach (GeoImageControl imageCtl in this.ImageControls.Where(i => i.Source != null))
            {
                imageCtl.SetScale(Projection.MetersPerPixel);

                if (this.Projection is ProjectionUtm projUtm)
                {
                    // Two policies apply. Either the projection's zone is stamped onto every
                    // image, or each image's zone seeds the survey zone so all images share one.
                    if (Zonemaster.IsUtmZoneDeterminedByData)
                    {
                        imageCtl.Model.Bounds.UtmZone = projUtm.Zone; // Let the image determine the zone used for this projection.
                    }
                    else
                    {
                        // We need to make sure all the image models have the same zone in order to display them.
                        Zonemaster.InitSurveyUtmZone(imageCtl.Model.Bounds.UtmZone);
                    }
                }

                // The zone is settled first, so this conversion uses the zone chosen above.
                Point pt = this.Projection.ToPoint(imageCtl.Model.Bounds.NorthWest);

                // These attached properties take effect only when ImageLayer is a Canvas.
                imageCtl.SetValue(Canvas.LeftProperty, pt.X);
                imageCtl.SetValue(Canvas.TopProperty, pt.Y);
            }
        }

        public void BringSelectedToTop()
        {
            foreach (var imageCtl in this.ImageControls.Where(i => i.Source != null))
            {
                // Selected controls get z-index 1000 and the rest 0. Controls without a source are
                // left unchanged.
                imageCtl.SetValue(Panel.ZIndexProperty, imageCtl.IsSelected ? 1000 : 0);
            }
        }

        /// <summary>
        /// The user's wish to see the images. SetVisibility turns it into the effective IsVisible,
        /// and null counts as false there.
        /// </summary>
        public bool? IsVisibilityDesired
        {
            get { return (bool?)GetValue(IsVisibilityDesiredProperty); }
            set { SetValue(IsVisibilityDesiredProperty, value); }
        }

        // DependencyProperty IsVisibilityDesired.  Gets set to true if user toggles menu control.
        public static readonly DependencyProperty IsVisibilityDesiredProperty =
            DependencyProperty.Register("IsVisibilityDesired", typeof(bool?), typeof(GeoImagePresentationModel),
              new FrameworkPropertyMetadata((bool?)false, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnIsVisibilityDesiredChanged)));

        // C# Widget for the IsVisibilityDesiredProperty dependency property.
        private static void OnIsVisibilityDesiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static bridge to the virtual hook. The hook itself is a no-op.
            var gipm = (GeoImagePresentationModel)d;
            bool? oldIsVisibilityDesired = (bool?)e.OldValue;
            bool? newIsVisibilityDesired = gipm.IsVisibilityDesired;
            gipm.OnIsVisibilityDesiredChanged(oldIsVisibilityDesired, newIsVisibilityDesired);
        }

        protected virtual void OnIsVisibilityDesiredChanged(bool? oldIsVisibilityDesired, bool? newIsVisibilityDesired) { }

        /// <summary>
        /// Effective visibility computed by SetVisibility. It drives the panel's Visibility through
        /// visibilityBinding.
        /// </summary>
        public bool? IsVisible
        {
            get { return (bool?)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        // DependencyProperty IsVisible.  This is the true-false visiblity flag.
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool?), typeof(GeoImagePresentationModel),
              new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnIsVisibleChanged)));

        // C# Widget for the IsVisibleProperty dependency property.
        private static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gipm = (GeoImagePresentationModel)d;
            bool? oldIsVisible = (bool?)e.OldValue;
            bool? newIsVisible = gipm.IsVisible;
            gipm.OnIsVisibleChanged(oldIsVisible, newIsVisible);
        }

        protected virtual void OnIsVisibleChanged(bool? oldIsVisible, bool? newIsVisible)
        {
            // The scale widget is hidden whenever the images are hidden.
            SetScaleVisibility();
        }

        /// <summary>
        /// Created on the first Load and reused afterwards, even if Load later runs for another
        /// type.
        /// </summary>
        protected SurfacePlotScale ScaleWidget { get; set; }

        #endregion

        #region Opacity

        /// <summary>
        /// One-way bound to the image panel's Opacity, with a default of 1.0.
        /// </summary>
        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(GeoImagePresentationModel),
              new FrameworkPropertyMetadata(1.0,
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnOpacityChanged)));

        private static void OnOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static bridge to the virtual hook. The hook itself is a no-op.
            var gipm = (GeoImagePresentationModel)d;
            var oldOpacity = (double)e.OldValue;
            var newOpacity = gipm.Opacity;
            gipm.OnOpacityChanged(oldOpacity, newOpacity);
        }

        protected virtual void OnOpacityChanged(double oldOpacity, double newOpacity) { }

        #endregion

        #region Image Control Manipulation

        private void OnGeoImageChanged(Infrastructure.Events.GeoImageChangedEventArgs args)
        {
            // The cast assumes the event's model is an IGeoImageModel.
            IGeoImageModel gim = (IGeoImageModel)args.GeoImageModel;
            bool isSelectionOnly = args.Action == Infrastructure.Events.DataAction.Select;

            // Only Select actions change the selection. Every action refreshes the scale widget.
            if (isSelectionOnly)
            {
                // A null image, or an image of another type, clears this layer's selection, so
                // only the owning layer shows a selected image.
                if (gim != null && args.ImageType.Equals(this.ImageType))
                {
                    SelectThumbnail(gim);
                    SelectImageControl(gim);
                }
                else
                {
                    SelectThumbnail(null);
                    SelectImageControl(null);
                }
            }

            // The scale shows the model's best palette for the current state, which can change
            // with the selection.
            UpdateScaleWidget(this.MultiGeoImageModel.GetBestPalette());
        }

        private void OnMultiGeoImageChanged(Infrastructure.Events.MultiGeoImageChangedEventArgs args)
        {

            // Events from other model kinds or other image types are dropped before any state
            // changes.
            if (args.MultiGeoImageModel is not IMultiGeoImageModel mgim)
                return;

            if (!mgim.ImageType.Equals(this.ImageType))
                return;

            // Adopting the event's model instance also recomputes HasCommonScale when the instance
            // differs.
            MultiGeoImageModel = mgim;
            IGeoImageModel gim = args.GeoImageModel as IGeoImageModel;
            // When the event carries no image, no control is found and imgCtl stays null.
            GeoImageControl imgCtl = this.ImageControls.FirstOrDefault(ic => ic.Model.ImageId == gim?.ImageId);

            switch (args.Action)
            {
                case Infrastructure.Events.DataAction.Add:
                    // A duplicate Add is ignored. A new image turns on the desire to see images
                    // and becomes the selection.
                    if (imgCtl == null)
                    {
                        AddGeoImage(gim);

                        this.IsVisibilityDesired = true;
                        Infrastructure.Commands.ViewCommands.SelectGeoImageCommand.Execute(gim);
                    }
                    break;

                case Infrastructure.Events.DataAction.Delete:

                    // The selection is cleared before the control and its thumbnail are removed.
                    Infrastructure.Commands.ViewCommands.SelectGeoImageCommand.Execute(null);
                    this.RemoveImageControl(imgCtl);
                    break;

                case Infrastructure.Events.DataAction.MultipleDeletes:
                    this.RemoveImages();
                    break;

                case Infrastructure.Events.DataAction.Load:
                    Load();
                    break;

                case Infrastructure.Events.DataAction.Select:
                    var t = this.IsVisibilityDesired;
                    // The current desire is kept unless some control is selected. Example: desire
                    // false with one control selected gives true.
                    this.IsVisibilityDesired = ImageControls.Any(ic => ic.IsSelected) ? true : t;
                    break;
            }

            // After every action, visibility, positions and redraws are refreshed, even when the
            // action changed nothing.
            this.SetVisibility(IsVisibilityDesired);
            ProjectTheImages();

            this.ImageLayer?.InvalidateVisual();
            this.View?.InvalidatePlot();
        }

        /// <summary>
        /// Marks the matching control selected and every other control deselected. A null model
        /// deselects all.
        /// </summary>
        private void SelectImageControl(IGeoImageModel gim)
        {
            if (this.ImageControls.Count == 0)
                return;

            // The selected control is raised one above the current maximum. Example: z-indices 0,
            // 0 and 2 give it 3. Repeated selections keep raising the value.
            int maxZIndex = this.ImageControls.Max(ic => (int)ic.GetValue(Canvas.ZIndexProperty));


            foreach (GeoImageControl imgCtl in this.ImageControls)
            {
                if (gim == null || imgCtl.Model.ImageId != gim.ImageId)
                {
                    imgCtl.IsSelected = false;
                }
                else
                {
                    imgCtl.IsSelected = true;
                    imgCtl.SetValue(Canvas.ZIndexProperty, maxZIndex + 1);
                }
            }
        }

        private void RemoveFromView(GeoImageControl imgCtl)
        {
            // Removes the thumbnail, clears the control and detaches it from the panel. The caller
            // drops it from ImageControls.
            IGeoImageModel gim = imgCtl.Model;
            RemoveThumbnail(gim);
            imgCtl.Clear();

            ImageLayer?.Children.Remove(imgCtl);
        }

        public void RemoveImages()
        {
            // The list is cleared only after the loop, because removing items during the foreach
            // would break the enumeration.
            foreach (GeoImageControl imgCtl in this.ImageControls)
            {
                RemoveFromView(imgCtl);
            }
            this.ImageControls.Clear();

            SetScaleVisibility();
        }

        public void RemoveImageControl(GeoImageControl imgCtl)
        {
            // A null control is ignored, which covers Delete events for images that have no
            // control.
            if (imgCtl == null)
                return;

            RemoveFromView(imgCtl);

            this.ImageControls.Remove(imgCtl);

            SetScaleVisibility();
        }

        public void ChangeImageSource(IGeoImageModel gim)
        {
            // Replaces the source and size of the control with the same ImageId and does nothing
            // if none matches. Repositioning is left to UpdateView.
            GeoImageControl imgCtl = this.ImageControls.FirstOrDefault(i => i.Model.ImageId == gim?.ImageId);
            if (imgCtl == null)
                return;

            imgCtl.Source = gim.ImageSource;
            imgCtl.Width = gim.ImageWidth;
            imgCtl.Height = gim.ImageHeight;
        }

        public void UpdateView()
        {
            ProjectTheImages();
        }

        /// <summary>
        /// Two-way binds one of this model's dependency properties to a property of another object,
        /// using the source property's name as the binding path.
        /// </summary>
        public void BindProperty(DependencyProperty targetProperty, DependencyObject sourceObject, DependencyProperty sourceProperty)
        {
            var r = new Binding(sourceProperty.Name)
            {
                Source = sourceObject,
                Mode = BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, targetProperty, r);
        }

        public IGeoImagePresentationModel Load()
        {
            return Load(ImageType);
        }

        public virtual IGeoImagePresentationModel Load(GeoImageType imageType)
        {
            // isLoading is true only while the reload runs, and the finally block resets it even
            // if the reload throws.
            this.isLoading = true;

            try
            {
                this.ImageType = imageType;

                // Controls and thumbnails of the previous load are cleared before the new model is
                // resolved, so nothing from another type remains.
                this.RemoveImages();
                this.RemoveThumbnails();

                // The container is asked for the registration named after the image type.
                this.MultiGeoImageModel = Container.Resolve<IMultiGeoImageModel>(imageType.Name);

                foreach (IGeoImageModel gim in this.MultiGeoImageModel.ImageModels)
                {
                    AddGeoImage(gim);
                }

                // The widget is created and attached only once. Its title and layout follow the
                // type of the first Load, and it reaches the scale panel only if ScaleLayer is
                // already set.
                if (this.ScaleWidget == null)
                {
                    this.ScaleWidget = CreateScaleWidget();
                    AddScaleWidgetToLayer(ScaleWidget);
                }

                this.HasCommonScale = this.MultiGeoImageModel.CommonPalette != null;

                // With no palette argument, UpdateScaleWidget takes the model's best palette.
                UpdateScaleWidget();

                SetScaleVisibility();
                // Positions are applied after the controls exist, because ProjectTheImages works
                // only on registered controls that have a source.
                ProjectTheImages();
            }
            finally
            {
                this.isLoading = false;
            }

            return this;
        }

        public bool isLoading { get; set; }

        /// <summary>
        /// The widget receives colour stops only from an initialised palette. Otherwise its stops
        /// are null, and SetScaleVisibility then hides the scale.
        /// </summary>
        private void UpdateScaleWidget(Palette imagePalette = null)
        {

            if (this.ScaleWidget == null)
                return;

            if (imagePalette == null)
                imagePalette = MultiGeoImageModel.GetBestPalette();

            this.ScaleWidget.ColorStops = imagePalette?.IsInitialized == true ? imagePalette.ColorStops : null;
        }

        /// <summary>
        /// Field, custom series and unknown types get a vertical scale on the right. Gradient gets
        /// a horizontal scale along the bottom and partial gradient one along the top, all titled
        /// with the type's units.
        /// </summary>
        private SurfacePlotScale CreateScaleWidget()
        {
            string title = ImageType.Name;
            string units = ImageType.Units;
            SurfacePlotScale ss;

            if (ImageType.Equals(GeoImageTypes.Field))
            {
                ss = new SurfacePlotScale()
                {
                    ScaleTitle = "Field in ",
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Units = ImageType.Units,
                    Orientation = Orientation.Vertical,
                };
            }
            else if (ImageType.Equals(GeoImageTypes.CustomSeries))
            {
                ss = new SurfacePlotScale()
                {
                    ScaleTitle = "Other",
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Units = ImageType.Units,
                    Orientation = Orientation.Vertical,
                };
            }
            else if (ImageType.Equals(GeoImageTypes.Gradient))
            {
                ss = new SurfacePlotScale()
                {
                    ScaleTitle = "Analytic Signal in ",
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Units = ImageType.Units,
                    Orientation = Orientation.Horizontal,
                };
            }
            else if (ImageType.Equals(GeoImageTypes.PartialGradient))
            {
                ss = new SurfacePlotScale()
                {
                    ScaleTitle = "Partial Gradient in ",
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    Units = ImageType.Units,
                    Orientation = Orientation.Horizontal,
                };
            }
            else
            {
                ss = new SurfacePlotScale()
                {
                    ScaleTitle = "Field in ",
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Units = ImageType.Units,
                    Orientation = Orientation.Vertical
                };
            }

            return ss;
        }

        private void AddScaleWidgetToLayer(SurfacePlotScale scale)
        {
            // The panel is emptied first so it holds at most the one widget.
            if (this.ScaleLayer == null)
                return;
            this.ScaleLayer.Children.Clear();
            if (scale != null)
            {
                this.ScaleLayer.Children.Add(scale);
            }
        }

        public Panel ScaleLayer { get; set; }

        protected void OnSurveyLoad(Infrastructure.Events.ReloadSurveyEventArgs args)
        {
            // Before a survey reload the images are cleared, and afterwards they are rebuilt. The
            // rebuild warns if the first image does not suit the current projection.
            if (args.IsBeforeLoad)
            {
                this.RemoveImages();
            }
            if (args.IsAfterLoad)
            {
                this.Load(ImageType);
                this.SetVisibility(IsVisibilityDesired, true);
            }
        }

        private bool IsImageCompatibleWithProjection(IGeoImageModel gim, IProjection projection)
        {
            // Images that are not projected always fit. A projected image needs loaded controls
            // and the same projection type, so with no projection set it does not fit.
            if (gim.IsProjected)
            {
                if (!this.IsLoaded)
                    return false;

                return gim.ProjectionType == projection?.ProjectionType;
            }

            return true;
        }

        public Panel ThumbnailLayer { get; set; }

        public void SetVisibility(bool? isVisibilityDesired, bool giveCompatibilityWarning = false, bool allowProjectionChange = false)
        {

            // Images are hidden when nothing is loaded, there are no controls, or the desire is
            // false or null.
            if (this.IsLoaded == false || ImageControls.Count == 0 || (isVisibilityDesired.GetValueOrDefault() == false))
            {
                this.IsVisible = false;
            }
            else
            {
                // This should be checked elsewhere -- should be within the IO side.
                IGeoImageModel gim = ImageControls[0].Model;
                // Without a source this returns at once and leaves IsVisible and the scale
                // untouched.
                if (gim?.ImageSource == null)
                    return;

                if (!IsImageCompatibleWithProjection(gim, this.Projection))
                {
                    // If projection changes are allowed, a projection switch is requested.
                    // Otherwise the user may get a notice.
                    if (allowProjectionChange)
                    {
                        Infrastructure.Commands.ViewCommands.ChangeGeoPlotProjection.Execute(new Tuple<ProjectionTypes>(gim.ProjectionType));
                        User.Tell("Projection changed to suit image.", Infrastructure.Events.Errors.MessageTypes.Information);
                    }
                    else if (giveCompatibilityWarning)
                    {
                        User.Tell($"Geo-referenced image not compatible with {projection?.ProjectionType} projection.", Infrastructure.Events.Errors.MessageTypes.Information);
                    }
                }

                // The image is shown only if it fits the projection as it stands once the steps
                // above have run.
                this.IsVisible = IsImageCompatibleWithProjection(gim, projection);
            }
            SetScaleVisibility();
        }

        private void SetScaleVisibility()
        {
            if (this.ScaleLayer == null)
                return;

            // SHow the scale widget if there is one to show
            var showScale =
                this.IsVisible.GetValueOrDefault() &&        // only of the image is visible,
                this.ScaleWidget?.ColorStops != null &&      // If color stops exist
                this.ImageControls.Count > 0 &&              // there are image controls registered
                ( this.HasCommonScale ||                     // and there a common scale
                this.ImageControls.Count(ic => ic.IsSelected) > 0 // or at least one is selected - to see which is selected.
                 || this.ImageControls.Count == 1 );         // In the case where no selection has been made, if there is only one image control then show the scale.
            ScaleLayer.Visibility = showScale.ToVisibility();
        }

        #endregion Image Control Manipulation

        #region Geo Image

        public void AddGeoImage(IGeoImageModel gim)
        {
            try
            {
                // Images without a source are skipped. In single-image mode any existing images
                // are removed first.
                if (gim?.ImageSource == null)
                    return;

                if (AllowMultipleImages == false)
                    RemoveImages();

                // The control is registered even if ImageLayer is null, and the layer setter adds
                // it later.
                ImageLayer?.Children.Add(MakeGeoImageControl(gim));

                AddThumbnailToView(gim);
            }
            catch (Exception)
            {
                // Any failure is reported to the user and not rethrown, so a partly added image
                // can remain.
                User.Tell("An error occurred loading a geo-referenced image.");
            }
        }

        #endregion

        #region Thumbnails

        private void RemoveThumbnails()
        {
            this.ThumbnailLayer?.Children.Clear();
        }

        private void SelectThumbnail(IGeoImageModel selectedImageModel)
        {
            if (this.ThumbnailLayer == null)
                return;

            // Each thumbnail is selected exactly when its ImageId matches. A null model deselects
            // all.
            foreach (var child in this.ThumbnailLayer.Children)
            {
                if (child is GeoImageThumbnail imgThm)
                {
                    imgThm.IsSelected = imgThm.GeoImageModel.ImageId == selectedImageModel?.ImageId;
                }
            }
        }

        private void RemoveThumbnail(IGeoImageModel imgModel)
        {
            if (this.ThumbnailLayer == null) return;

            // Only the first matching thumbnail is removed. The break leaves the loop right after
            // the removal, before enumeration continues over the changed collection.
            foreach (UIElement child in this.ThumbnailLayer.Children)
            {
                int? currentImageId = (child as GeoImageThumbnail)?.GeoImageModel.ImageId;
                if (currentImageId == imgModel.ImageId)
                {
                    ThumbnailLayer.Children.Remove(child);
                    break;
                }
            }
        }

        private void AddThumbnailToView(IGeoImageModel gim)
        {
            // Each thumbnail is given this model together with its image model.
            this.ThumbnailLayer?.Children.Add(new GeoImageThumbnail(gim, this));
        }

        #endregion
    }
}
