using System;

namespace alroVel.Route.OldModel
{
    /// <summary>
    /// Track can be created with different actions
    /// </summary>
	public enum TrackAction
	{
		/// <summary>
		/// Members are numbered by position, so insert new actions only at the end.
		/// </summary>
		NOT_SPECIFIED, // not specified
		CYCLO_ROAD, // roadbike
		CYCLO_MTB, // mountain bike
		WALK_MOUNTAIN, // normal walk
		RUN, // normal run
		SKI, // Skiing
		INLINE,
		OTHER // Other, for example, kind of car

	};
    /// <summary>
    /// Track difficulty
    /// </summary>
	public enum TrackDifficulty 
	{	
		/// <summary>
		/// Ordered from easiest to hardest after NOT_SPECIFIED, so comparisons by value follow
		/// difficulty.
		/// </summary>
		NOT_SPECIFIED, // not specified
		RELAX, // pretty easy, no hills
		VERY_EASY, // some short
		EASY,
		INTERMEDIATE,
		DIFFICULT,
		VERY_DIFFICULT,
		EXTREME // Very difficult track
	};
    /// <summary>
    /// Track mode can be created in
    /// </summary>
	public enum TrackMode
	{
        /// <summary>
        /// PLAIN covers text formats; GE is a zipped archive and needs unpacking first.
        /// </summary>
        PLAIN, // GPX, KML, TCX
        GE // in Google Earth .kmz (zip)

	};
    /// <summary>
    /// Delegate for track
    /// </summary>
	public delegate void TrackEvent( Track t );
    /// <summary>
    /// Delegate for track information
    /// </summary>
	public delegate void TrackNetInfoAction( TrackNetInfo t);

}
