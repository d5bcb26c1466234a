/*
 * Roots route-video storage at CreateAppDataLocalSubdir("RouteVideos"); unlike the other managers,
 * it takes no user.
 */
namespace alroVel.Route.RouteVideo
{
    public class dravivioRouteFileBasedVideoManager : dravivioRouteVideoManager
    {
        public dravivioRouteFileBasedVideoManager()
            : base(dravivioApplicationBackend.CreateAppDataLocalSubdir("RouteVideos"))
        {
        }
    }
}
