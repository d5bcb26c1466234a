using System.Collections.Generic;
using System.IO;
using System.Linq;
using alroVel.Synchronization;

namespace alroVel.Route.RouteVideo
{
    public abstract class dravivioRouteVideoManager : dravivioFileSynchronizable
    {
        protected dravivioRouteVideoManager(DirectoryInfo dataDir)
            : base(dataDir)
        {
            ReloadEditorRoutes();
        }

        /// <summary>
        /// The files of the routes made in the route editor, as last read from the Editor folder.
        /// </summary>
        public IReadOnlyList<FileInfo> EditorRoutes { get; private set; }

        public void ReloadEditorRoutes()
        {
            EditorRoutes = DataDir.CreateSubdirectory("Editor").GetFiles().OrderBy(f => f.Name).ToList();
        }
    }
}
