using System;
using Assets.Scripts.Messaging.Data;
using UnityEngine;

/// <summary>
/// The route being ridden: its profile (position, altitude and slope by distance), the video
/// frames along it and, on an AR route, the camera's pose in each camera frame.
/// </summary>
public class Route : MonoBehaviour
{
    /// <summary>
    /// Intrinsics of the camera in a segment of the route: focal length as a fraction of the image
    /// width (alpha) and height (beta), principal point as a fraction of the image (cx, cy).
    /// </summary>
    [Serializable]
    public class CameraProjectionParameters
    {
        public float alpha;
        public float beta;
        public float cx;
        public float cy;
    }

    /// <summary>
    /// Frames ahead over which objects show when the route has no visibility data.
    /// </summary>
    public const int DefaultVisibility = 300;

    /// <summary>
    /// Frames on each side averaged into filteredCameraPositions.
    /// </summary>
    private const int CameraFilterRadius = 5;

    /// <summary>
    /// Frames over which the direction of the trajectory is taken.
    /// </summary>
    private const int TrajectoryLookAhead = 5;

    // Camera pose per camera frame, in route units (world = route units * scale).
    public Quaternion[] cameraRotations;
    public Vector3[] cameraPositions;
    public Vector3[] filteredCameraPositions;

    // First camera frame of each camera segment, and the segment's intrinsics.
    public int[] cameraRouteSegments;
    public CameraProjectionParameters[] cameraSegmnetsProjectionParameters;

    /// <summary>
    /// Per camera frame: how many frames ahead objects are visible.
    /// </summary>
    public int[] frameVisibility;

    /// <summary>
    /// Video frames before the first camera frame.
    /// </summary>
    public int frameOffset;
    public float scale = 1;
    public float routeYOffset;
    public string title;

    private RoutePoint[] points = new RoutePoint[0];
    private VideoPoint[] videoPoints = new VideoPoint[0];

    public int ID { get; private set; }

    /// <summary>
    /// Metres from the start to the finish.
    /// </summary>
    public float Length { get; private set; }

    public float VideoFps { get; set; } = 29.97f;
    public float RiderScale { get; set; } = 1;
    public bool LeftHanded { get; set; }

    public bool IsAR
    {
        get { return cameraPositions != null && cameraPositions.Length > 0; }
    }

    /// <summary>
    /// Takes the profile and the video points of the route; the camera data already set stays.
    /// </summary>
    public void LoadRouteData(SetRouteData data)
    {
        ID = data.routeId;
        title = data.title;
        points = data.points ?? new RoutePoint[0];
        videoPoints = data.videoPoints ?? new VideoPoint[0];
        Length = points.Length > 0 ? points[points.Length - 1].distance : 0;

        if (IsAR)
        {
            filteredCameraPositions = new Vector3[cameraPositions.Length];
            for (var i = 0; i < cameraPositions.Length; i++)
            {
                var from = Math.Max(0, i - CameraFilterRadius);
                var to = Math.Min(cameraPositions.Length - 1, i + CameraFilterRadius);
                var sum = new Vector3(0, 0, 0);
                for (var j = from; j <= to; j++)
                    sum = sum + cameraPositions[j];
                filteredCameraPositions[i] = sum * (1f / (to - from + 1));
            }
        }
    }

    #region Profile

    // The profile point before m and the fraction of the way to the next one.
    private void Locate(float m, out int i, out float t)
    {
        i = 0;
        t = 0;
        while (i < points.Length - 2 && points[i + 1].distance < m)
            i++;
        if (points.Length < 2)
            return;
        var length = points[i + 1].distance - points[i].distance;
        t = length > 0 ? Mathf.Clamp((m - points[i].distance) / length, 0, 1) : 1;
    }

    /// <summary>
    /// Slope at m as a fraction (0.06 is 6%).
    /// </summary>
    public float GetSlope(float m)
    {
        if (points.Length < 2)
            return 0;
        Locate(m, out var i, out _);
        var length = points[i + 1].distance - points[i].distance;
        return length > 0 ? (points[i + 1].altitude - points[i].altitude) / length : 0;
    }

    public double GetAltitude(float m)
    {
        if (points.Length == 0)
            return 0;
        Locate(m, out var i, out var t);
        if (points.Length == 1)
            return points[0].altitude;
        return Mathf.Lerp(points[i].altitude, points[i + 1].altitude, t);
    }

    public void GetLocation(float m, out double latitude, out double longitude)
    {
        latitude = longitude = 0;
        if (points.Length == 0)
            return;
        Locate(m, out var i, out var t);
        var next = points[Math.Min(i + 1, points.Length - 1)];
        latitude = points[i].latitude + (next.latitude - points[i].latitude) * t;
        longitude = points[i].longitude + (next.longitude - points[i].longitude) * t;
    }

    /// <summary>
    /// Metres of ascent from one distance to a farther one (descents count nothing).
    /// </summary>
    public float GetClimbBetween(float from, float to)
    {
        if (to <= from)
            return 0;
        float climb = 0;
        var previous = (float)GetAltitude(from);
        foreach (var point in points)
        {
            if (point.distance <= from || point.distance >= to)
                continue;
            climb += Math.Max(0, point.altitude - previous);
            previous = point.altitude;
        }
        return climb + Math.Max(0, (float)GetAltitude(to) - previous);
    }

    #endregion
    #region Video

    // Linear mapping between the video points, held at the first and the last one.
    private float MapVideoPoints(float value, bool fromFrame)
    {
        if (videoPoints.Length == 0)
            return 0;
        Func<VideoPoint, float> x = p => fromFrame ? p.frame : p.distance;
        Func<VideoPoint, float> y = p => fromFrame ? p.distance : p.frame;
        if (value <= x(videoPoints[0]))
            return y(videoPoints[0]);
        for (var i = 1; i < videoPoints.Length; i++)
        {
            if (value <= x(videoPoints[i]))
            {
                var span = x(videoPoints[i]) - x(videoPoints[i - 1]);
                var t = span > 0 ? (value - x(videoPoints[i - 1])) / span : 1;
                return Mathf.Lerp(y(videoPoints[i - 1]), y(videoPoints[i]), t);
            }
        }
        return y(videoPoints[videoPoints.Length - 1]);
    }

    /// <summary>
    /// The frame at which the video reaches m metres (the first such frame if it stands there).
    /// </summary>
    public float GetFrameForDistance(float m)
    {
        return MapVideoPoints(m, false);
    }

    public float GetDistanceForFrame(float frame)
    {
        return MapVideoPoints(frame, true);
    }

    /// <summary>
    /// Metres per second the video covers at normal speed between two frames (over one frame
    /// when they are closer).
    /// </summary>
    public float AverageVideoSpeed(float fromFrame, float toFrame)
    {
        if (toFrame - fromFrame < 1)
            toFrame = fromFrame + 1;
        return (GetDistanceForFrame(toFrame) - GetDistanceForFrame(fromFrame)) / (toFrame - fromFrame) * VideoFps;
    }

    #endregion
    #region Camera

    // The camera frame before frame and the fraction of the way to the next one.
    private static void FramePosition(float frame, int count, out int i, out int next, out float t)
    {
        var clamped = Mathf.Clamp(frame, 0, count - 1);
        i = (int)Math.Floor(clamped);
        next = Math.Min(i + 1, count - 1);
        t = clamped - i;
    }

    public Vector3 GetCameraPosition(float frame)
    {
        return GetCameraPosition(frame, cameraPositions);
    }

    /// <summary>
    /// World position of the camera at a (fractional) camera frame, from the given positions.
    /// </summary>
    public Vector3 GetCameraPosition(float frame, Vector3[] positions)
    {
        if (positions == null || positions.Length == 0)
            return new Vector3(0, 0, 0);
        FramePosition(frame, positions.Length, out var i, out var next, out var t);
        return (positions[i] + (positions[next] - positions[i]) * t) * scale;
    }

    public Quaternion GetCameraRotation(float frame)
    {
        if (cameraRotations == null || cameraRotations.Length == 0)
            return Quaternion.identity;
        FramePosition(frame, cameraRotations.Length, out var i, out var next, out var t);
        return Quaternion.Slerp(cameraRotations[i], cameraRotations[next], t);
    }

    /// <summary>
    /// Direction of the road at a camera frame: where the (filtered) camera path leads, or where it
    /// came from at its end; the camera's own rotation where the camera stands still.
    /// </summary>
    public Quaternion GetTrajectoryOrientation(float frame)
    {
        var positions = filteredCameraPositions != null && filteredCameraPositions.Length > 0 ? filteredCameraPositions : cameraPositions;
        var direction = GetCameraPosition(frame + TrajectoryLookAhead, positions) - GetCameraPosition(frame, positions);
        if (direction.magnitude < 1e-4f)
            direction = GetCameraPosition(frame, positions) - GetCameraPosition(frame - TrajectoryLookAhead, positions);
        if (direction.magnitude < 1e-4f)
            return GetCameraRotation(frame);
        return Quaternion.LookRotation(direction, Vector3.up);
    }

    public void SetCameraTransform(float frame, Transform cameraTransform)
    {
        cameraTransform.position = GetCameraPosition(frame);
        cameraTransform.rotation = GetCameraRotation(frame);
    }

    /// <summary>
    /// Gives the camera the field of view of the segment the frame is in; with keepAspect false the
    /// aspect ratio is set from the segment's focal lengths as well.
    /// </summary>
    public void SetCameraProjection(float frame, Camera camera, bool keepAspect)
    {
        if (cameraRouteSegments == null || cameraSegmnetsProjectionParameters == null)
            return;
        var segment = -1;
        for (var i = 0; i < cameraRouteSegments.Length && i < cameraSegmnetsProjectionParameters.Length; i++)
        {
            if (cameraRouteSegments[i] <= frame)
                segment = i;
        }
        if (segment < 0)
            return;

        var p = cameraSegmnetsProjectionParameters[segment];
        if (p.beta <= 0)
            return;
        camera.fieldOfView = 2f * Mathf.Atan(0.5f / p.beta) * Mathf.Rad2Deg;
        if (!keepAspect && p.alpha > 0)
            camera.aspect = p.beta / p.alpha;
    }

    #endregion

    /// <summary>
    /// How many frames ahead of the camera frame objects are visible.
    /// </summary>
    public int GetVisibilityForFrame(float frame)
    {
        if (frameVisibility == null || frameVisibility.Length == 0)
            return DefaultVisibility;
        return frameVisibility[(int)Mathf.Clamp(Mathf.Round(frame), 0, frameVisibility.Length - 1)];
    }
}
