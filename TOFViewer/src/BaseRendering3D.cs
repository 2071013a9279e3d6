/*
 * Base for 3D renderings that collect WPF GeometryModel3D objects in one shared list. Subclasses
 * fill the list through the protected add methods, and callers read it through ModelList and check
 * IsRendered.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace TOFViewer
{
    public abstract class BaseRendering3D
    {
        protected static Vector3D _RenderNormal3D = new Vector3D(0, 0, 0);

        /// <summary>
        /// Refresh starts true, while IsDisplayed and IsEnabled start false.
        /// </summary>
        private bool _Refresh = true;
        private bool _IsDisplayed;
        private bool _IsEnabled;

        protected List<GeometryModel3D> _ModelList = new List<GeometryModel3D>();

        #region Public Properties

        public bool Refresh
        {
            get { return _Refresh; }
            set { _Refresh = value; }
        }

        public bool IsDisplayed
        {
            get { return _IsDisplayed; }
            set { _IsDisplayed = value; }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value; }
        }

        /// <summary>
        /// True once at least one model is in the list. A subclass that clears the list before
        /// rebuilding reads as not rendered until it adds again.
        /// </summary>
        public bool IsRendered
        {
            get { return _ModelList.Count > 0; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers can change it.
        /// </summary>
        public List<GeometryModel3D> ModelList
        {
            get { return _ModelList; }
        }

        #endregion

        #region Protected Methods

        protected bool AddModel(GeometryModel3D newGeometryModel)
        {
            _ModelList.Add(newGeometryModel);

            return true;
        }

        protected bool AddModels(List<GeometryModel3D> newGeometryModels)
        {
            _ModelList.AddRange(newGeometryModels);

            return true;
        }

        /// <summary>
        /// Adds the other rendering's model objects by reference, so both lists share the same
        /// models. Each add method always returns true.
        /// </summary>
        protected bool AddRenderings(BaseRendering3D renderings)
        {
            _ModelList.AddRange(renderings.ModelList);

            return true;
        }

        #endregion
    }
}
