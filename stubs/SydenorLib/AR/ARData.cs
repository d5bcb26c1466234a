// Stand-in for SydenorLib.AR.ARData: the AR data of a route (camera track and objects), read from a
// plain text format this stand-in defines (below).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using SydenorLib.Maths;

namespace SydenorLib.AR
{
    /// <summary>
    /// UTF-8 text, one record a line, fields split by blanks, numbers in invariant form; blank lines
    /// and lines starting with # are skipped. The first record is the header "ardata 1"; then any of
    /// <code>
    /// offset VIDEO_FRAME_OFFSET
    /// height CAMERA_HEIGHT
    /// riderscale RIDER_SCALE
    /// lefthanded 0|1
    /// frame PX PY PZ RX RY RZ VISIBILITY              (one per camera frame, in order)
    /// segment FIRST_FRAME ALPHA BETA CX CY
    /// object TYPE DISTANCE MANUAL_VISIBILITY SX SY SZ PX PY PZ RX RY RZ [CUSTOM_URL]
    /// </code>
    /// TYPE is an ARObjectTypeId name. Anything else throws FormatException.
    /// </summary>
    public class ARData
    {
        public ARRoute Route { get; private set; }
        public List<ARObject> Objects { get; private set; }

        public static ARData LoadFromByteData(byte[] data)
        {
            var route = new ARRoute();
            var objects = new List<ARObject>();
            var positions = new List<Vector3d>();
            var rotations = new List<Vector3d>();
            var visibility = new List<int>();
            var segments = new List<int>();
            var parameters = new List<ARCameraParameters>();
            var header = false;

            using (var reader = new StringReader(Encoding.UTF8.GetString(data)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length == 0 || f[0].StartsWith("#"))
                        continue;
                    if (!header)
                    {
                        if (f.Length != 2 || f[0] != "ardata" || f[1] != "1")
                            throw new FormatException("Not AR data");
                        header = true;
                        continue;
                    }
                    switch (f[0])
                    {
                        case "offset":
                            route.VideoFrameOffset = (int)Number(f, 1, 2);
                            break;
                        case "height":
                            route.CameraHeight = (float)Number(f, 1, 2);
                            break;
                        case "riderscale":
                            route.RiderScale = (float)Number(f, 1, 2);
                            break;
                        case "lefthanded":
                            route.LeftHanded = Number(f, 1, 2) != 0;
                            break;
                        case "frame":
                            positions.Add(Vector(f, 1, 8));
                            rotations.Add(Vector(f, 4, 8));
                            visibility.Add((int)Number(f, 7, 8));
                            break;
                        case "segment":
                            segments.Add((int)Number(f, 1, 6));
                            parameters.Add(new ARCameraParameters
                            {
                                alpha = (float)Number(f, 2, 6),
                                beta = (float)Number(f, 3, 6),
                                cx = (float)Number(f, 4, 6),
                                cy = (float)Number(f, 5, 6)
                            });
                            break;
                        case "object":
                            if (f.Length < 13 || f.Length > 14 || !Enum.TryParse(f[1], out ARObjectTypeId type) || !Enum.IsDefined(typeof(ARObjectTypeId), type))
                                throw new FormatException("Bad object: " + line);
                            objects.Add(new ARObject
                            {
                                ObjectTypeId = type,
                                Distance = (float)Number(f, 2, f.Length),
                                ManualVisibility = (float)Number(f, 3, f.Length),
                                Scale = Vector(f, 4, f.Length),
                                PositionOffset = Vector(f, 7, f.Length),
                                RotationOffset = Vector(f, 10, f.Length),
                                CustomUrl = f.Length == 14 ? f[13] : null
                            });
                            break;
                        default:
                            throw new FormatException("Unknown AR data record: " + f[0]);
                    }
                }
            }
            if (!header)
                throw new FormatException("Not AR data");

            route.CameraPositions = positions.ToArray();
            route.CameraRotations = rotations.ToArray();
            route.Visibility = visibility.ToArray();
            route.SlamSegments = segments.ToArray();
            route.CameraProjectionParameters = parameters.ToArray();
            return new ARData { Route = route, Objects = objects };
        }

        // Field i of a record that must have exactly count fields.
        private static double Number(string[] f, int i, int count)
        {
            if (f.Length != count)
                throw new FormatException("Bad " + f[0] + " record");
            return double.Parse(f[i], NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static Vector3d Vector(string[] f, int i, int count)
        {
            return new Vector3d(Number(f, i, count), Number(f, i + 1, count), Number(f, i + 2, count));
        }
    }
}
