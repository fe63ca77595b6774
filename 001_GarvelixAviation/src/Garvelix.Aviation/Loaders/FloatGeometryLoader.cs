/*
 * Reads and writes geometry split across two streams. A binary stream holds type codes, counts,
 * flags and strings, while all coordinates and radii go to a separate float stream that the reader
 * receives as a span and walks with a cursor passed by ref. CreateEntityCore reads the geometry
 * through ReadGeometry7 and then the entity's own fields, so every binary field must be written in
 * the order it is read here. Each point is stored latitude first, then longitude. Point lists are
 * simplified on load unless the threshold is NaN.
 */
using Garvelix.Mapping;
using System;
using System.IO;

namespace Garvelix.Aviation.Loaders
{ 
    /// <summary>
    /// A file format created internally to improve performance of the chart loading process.
    /// </summary>
    internal static class FloatGeometryLoader
    {
        /// <summary>
        /// Reads the geometry first, then whatever fields the entity type adds from the binary
        /// stream, leaving arrayPointer just past the geometry's floats for the next entity. The
        /// casts assume the stored geometry suits the entity type; otherwise an
        /// InvalidCastException is thrown.
        /// </summary>
        public static GeographyEntity CreateEntityCore(BinaryReader reader, SphereRegion clippingRegion, ReadOnlySpan<float> floatArray, ref int arrayPointer, SkgEntityType type, float enforceLineComplexity, ChartLoadingEnvironment loadingEnvironment)
        {
            var geometry = ReadGeometry7(reader, clippingRegion, floatArray, ref arrayPointer, enforceLineComplexity, loadingEnvironment);

            switch (type)
            {
                case SkgEntityType.Land:
                    {
                        // The string starts with a two-character country code and the rest is the
                        // name, so "DEBerlin" gives code "DE" and name "Berlin". A string shorter
                        // than two characters throws.
                        string countryCodeAndName = reader.ReadString();
                        string name = countryCodeAndName.Substring(2);
                        string countryCode = countryCodeAndName.Substring(0, 2);
                        return new TerrainGeography(name, countryCode, (AreaGeometry)geometry);
                    }
                case SkgEntityType.Lake:
                    return new GroundCover((AreaGeometry)geometry, GroundCoverType.InlandWaterBody);
                case SkgEntityType.BuiltUp:
                    return new BuiltUpGeography((AreaGeometry)geometry);
                case SkgEntityType.Sand:
                    return new Sand((AreaGeometry)geometry);
                case SkgEntityType.Railway:
                    {
                        RailwayFlags flags = RailwayFlags.Default;
                        // The older Railway record holds only a tunnel flag, while Railway2 stores
                        // the whole flags byte.
                        if (reader.ReadBoolean())
                        {
                            flags |= RailwayFlags.Tunnel;
                        }

                        return new Railway(flags, (MultiplePointsGeometry)geometry);
                    }
                case SkgEntityType.Railway2:
                    return new Railway((RailwayFlags)reader.ReadByte(), (MultiplePointsGeometry)geometry);
                case SkgEntityType.Road:
                    return new Road(RoadType.Primary, reader.ReadBoolean(), (PolylineGeometry)geometry);
                case SkgEntityType.Road2:
                    // C# evaluates arguments left to right, so the type byte is read before the
                    // boolean, matching the stored order. The same holds for the label type byte
                    // and the string that follows it.
                    return new Road((RoadType)reader.ReadByte(), reader.ReadBoolean(), (PolylineGeometry)geometry);
                case SkgEntityType.River:
                    return new River(RiverType.SmallLE500K, (PolylineGeometry)geometry);
                case SkgEntityType.River2:
                    return new River((RiverType)reader.ReadByte(), (PolylineGeometry)geometry);
                case SkgEntityType.Trees:
                    return new TreesGeography((AreaGeometry)geometry);
                case SkgEntityType.SceneryLabel:
                    return new NameLine((PolylineGeometry)geometry, (SceneryLabelType)reader.ReadByte(), reader.ReadString());
                case SkgEntityType.GroundCover:
                    return new GroundCover((AreaGeometry)geometry, (GroundCoverType)reader.ReadByte());
                case SkgEntityType.PowerLineScenery:
                    // This int is read and discarded so the binary stream stays aligned with the
                    // next record.
                    reader.ReadInt32();
                    return new PowerLineScenery((PolylineGeometry)geometry);
                case SkgEntityType.GeographicalBorder:
                    return new GeographicalBorder(reader.ReadString(), (PolylineGeometry)geometry);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// With a NaN threshold the points are copied unchanged into an array of exactly
        /// pointCount. Otherwise they are read into a rented position array, which can be longer
        /// than pointCount, so only indices 0 to pointCount - 1 are handed to the simplifier.
        /// </summary>
        private static EarthPosition[] ReadPointsAndEnforceLineComplexity(ReadOnlySpan<float> floatArray, int pointCount, ref int arrayPointer, float lineComplexityThreshold, bool polygon, ChartLoadingEnvironment loadingEnvironment)
        {
            if (float.IsNaN(lineComplexityThreshold))
            {
                EarthPosition[] pointArray = new EarthPosition[pointCount];
                ReadPointsCore(floatArray, pointCount, ref arrayPointer, pointArray);
                return pointArray;
            }
            else
            {
                // Do conversion and line complexity reduction in one pass, without requiring additional copying of memory around.
                var oldPointArray = loadingEnvironment.PositionArrayCache.Rent(pointCount);
                ReadPointsCore(floatArray, pointCount, ref arrayPointer, oldPointArray);

                var newPointArray = loadingEnvironment.ReduceLineComplexity(oldPointArray, 0, pointCount - 1, lineComplexityThreshold);
                // A polygon reduced to its two end points gets the original middle point back, so
                // 9 points reduced to 2 regain oldPointArray[4]. This must happen before the
                // rented array is returned, because after that it may be handed out again.
                if (polygon && newPointArray.Length == 2)
                {
                    // Polygon requires a middle point. This is added if its not present. It was removed by the line complexity because its not really needed.
                    // In theory I could check if the 3 points are on a straigth line, and not add the middle point then. The middle point produces a better looking
                    // sphere for the polygon, instead of a straight line going between the left and right side. But thats only happening in case were the area is very small.
                    // Odds are anyway that there will already be a middle point if the polygon is a bit larger.
                    newPointArray = new EarthPosition[] { newPointArray[0], oldPointArray[pointCount / 2], newPointArray[1] };
                }

                loadingEnvironment.PositionArrayCache.Return(oldPointArray);
                return newPointArray;
            }
        }

        /// <summary>
        /// Each point uses two floats: latitude at arrayPointer and longitude after it, passed to
        /// EarthPosition as longitude then latitude. Starting at 10 with 3 points reads floats 10
        /// to 15 and leaves the cursor at 16. A target shorter than pointCount throws before any
        /// point is read.
        /// </summary>
        public static void ReadPointsCore(ReadOnlySpan<float> floatArray, int pointCount, ref int arrayPointer, EarthPosition[] targetArray)
        {
            if (pointCount > targetArray.Length)
            {
                throw new InvalidOperationException();
            }

            for (int i = 0; i < pointCount; i++)
            {
                targetArray[i] = new EarthPosition(floatArray[arrayPointer + 1], floatArray[arrayPointer]);
                arrayPointer += 2;
            }
        }

        public static Geometry ReadGeometry7(BinaryReader reader, SphereRegion clippingRegion, ReadOnlySpan<float> floatArray, ref int arrayPointer, float enforceLineComplexity, ChartLoadingEnvironment loadingEnvironment)
        {
            // The type code comes from the binary stream while the points come from the float
            // span, so the two streams advance independently.
            GeometryType geometryType = (GeometryType)reader.ReadInt32();
            switch (geometryType)
            {
                case GeometryType.Polygon:
                    {
                        // Two floats are skipped because the writer puts two zero floats before
                        // every polygon's points.
                        arrayPointer++;
                        arrayPointer++;
                        var polygonPointCount = reader.ReadInt32();
                        return new PolygonGeometry(ReadPointsAndEnforceLineComplexity(floatArray, polygonPointCount, ref arrayPointer, enforceLineComplexity, true, loadingEnvironment), clippingRegion);
                    }
                case GeometryType.HolyPolygon:
                    {
                        arrayPointer++;
                        arrayPointer++;
                        var polygonPointCount = reader.ReadInt32();

                        // A holed polygon stores a start-index count and the indices in the binary
                        // stream. All of its points follow in the float span as one list.
                        int[] startindices = new int[reader.ReadInt32()];
                        for (int i = 0; i < startindices.Length; i++)
                        {
                            startindices[i] = reader.ReadInt32();
                        }

                        // Don't reduce the complexity of holes.
                        return new HolyPolygonGeometry(ReadPointsAndEnforceLineComplexity(floatArray, polygonPointCount, ref arrayPointer, float.NaN, false, loadingEnvironment), startindices, clippingRegion);
                    }
                case GeometryType.Polyline:
                    {
                        var polylinePointCount = reader.ReadInt32();
                        return new PolylineGeometry(ReadPointsAndEnforceLineComplexity(floatArray, polylinePointCount, ref arrayPointer, enforceLineComplexity, false, loadingEnvironment), clippingRegion);
                    }
                case GeometryType.Complex:
                    {
                        // Each step reads its type from the binary stream and a point from the
                        // float span. Any type other than Line is read as an arc, which adds a
                        // clockwise flag from the binary stream and three more floats: the radius,
                        // then a latitude and longitude pair.
                        ComplexGeometryStep[] complexSteps = new ComplexGeometryStep[reader.ReadInt32()];
                        for (int i = 0; i < complexSteps.Length; i++)
                        {
                            var stepType = (ComplexGeometryStepType)reader.ReadInt32();

                            float point2Latitude = floatArray[arrayPointer++];
                            float point2Longitude = floatArray[arrayPointer++];
                            var point2 = new EarthPosition(point2Longitude, point2Latitude);

                            if (stepType == ComplexGeometryStepType.Line)
                            {
                                complexSteps[i] = new ComplexGeometryStep(point2);
                            }
                            else
                            {
                                bool clockWise = reader.ReadBoolean();

                                float radius = floatArray[arrayPointer++];

                                float centerLatitude = floatArray[arrayPointer++];
                                float centerLongitude = floatArray[arrayPointer++];
                                var center = new EarthPosition(centerLongitude, centerLatitude);

                                complexSteps[i] = new ComplexGeometryArcStep(point2, radius, center, clockWise);
                            }
                        }

                        return new ComplexGeometry(complexSteps, clippingRegion);
                    }
                case GeometryType.Circle:
                    {
                        // A circle is three floats: centre latitude, centre longitude and radius,
                        // in the order the writer emits them.
                        float latitude = floatArray[arrayPointer++];
                        float longitude = floatArray[arrayPointer++];
                        float radius = floatArray[arrayPointer++];
                        return new CircleGeometry(new EarthPosition(longitude, latitude), radius, clippingRegion);
                    }
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// This is the counterpart of ReadGeometry7: codes, counts and flags go to mainWriter, and
        /// every float goes to pointsWriter. When verticalGeometry is given, its four positions are
        /// written to mainWriter before the geometry type code. Unsupported geometry types throw
        /// NotSupportedException.
        /// </summary>
        public static void WriteGeometryFloats(BinaryWriter mainWriter, BinaryWriter pointsWriter, Geometry geometry, VerticalGeometry verticalGeometry)
        {
            if (verticalGeometry != null)
            {
                WriteVerticalPosition(mainWriter, verticalGeometry.Bottom);
                WriteVerticalPosition(mainWriter, verticalGeometry.BottomMax);
                WriteVerticalPosition(mainWriter, verticalGeometry.Top);
                WriteVerticalPosition(mainWriter, verticalGeometry.TopMax);
            }

            if (geometry is CircleGeometry circle)
            {
                mainWriter.Write((int)GeometryType.Circle);
                pointsWriter.Write(circle.Centre.LatitudeInDegrees);
                pointsWriter.Write(circle.Centre.LongitudeInDegrees);
                pointsWriter.Write((float)circle.Radius);
            }
            else if (geometry is HolyPolygonGeometry holyPolygon)
            {
                mainWriter.Write((int)GeometryType.HolyPolygon);
                // These two zero floats are what ReadGeometry7 skips before reading polygon
                // points.
                pointsWriter.Write((float)0);
                pointsWriter.Write((float)0);
                mainWriter.Write(holyPolygon.Points.Length);
                foreach (EarthPosition position in holyPolygon.Points)
                {
                    pointsWriter.Write(position.LatitudeInDegrees);
                    pointsWriter.Write(position.LongitudeInDegrees);
                }

                // In the main stream the start-index count and values follow the point count,
                // which is the order in which the reader expects them.
                mainWriter.Write(holyPolygon.StartIndices.Length);
                foreach (int startIndex in holyPolygon.StartIndices)
                {
                    mainWriter.Write(startIndex);
                }
            }
            else if (geometry is PolygonGeometry polygon)
            {
                mainWriter.Write((int)GeometryType.Polygon);
                pointsWriter.Write((float)0);
                pointsWriter.Write((float)0);
                mainWriter.Write(polygon.Points.Length);
                foreach (EarthPosition position in polygon.Points)
                {
                    pointsWriter.Write(position.LatitudeInDegrees);
                    pointsWriter.Write(position.LongitudeInDegrees);
                }
            }
            else if (geometry is PolylineGeometry polyline)
            {
                mainWriter.Write((int)GeometryType.Polyline);
                mainWriter.Write(polyline.Points.Length);
                foreach (EarthPosition position in polyline.Points)
                {
                    pointsWriter.Write(position.LatitudeInDegrees);
                    pointsWriter.Write(position.LongitudeInDegrees);
                }
            }
            else if (geometry is PositionGeometry point)
            {
                mainWriter.Write((int)GeometryType.Point);
                pointsWriter.Write(point.Position.LatitudeInDegrees);
                pointsWriter.Write(point.Position.LongitudeInDegrees);
            }
            else if (geometry is ComplexGeometry complex)
            {
                mainWriter.Write((int)GeometryType.Complex);
                mainWriter.Write(complex.Steps.Length);
                foreach (ComplexGeometryStep step in complex.Steps)
                {
                    // + Write step type.
                    mainWriter.Write((step is ComplexGeometryArcStep) ? 1 : 0);

                    // + Point for both arc and line.
                    pointsWriter.Write(step.Point.LatitudeInDegrees);
                    pointsWriter.Write(step.Point.LongitudeInDegrees);
                    if (step is ComplexGeometryArcStep arc)
                    {
                        mainWriter.Write(arc.Clockwise);

                        pointsWriter.Write((float)arc.Radius);

                        pointsWriter.Write(arc.ToPoint.LatitudeInDegrees);
                        pointsWriter.Write(arc.ToPoint.LongitudeInDegrees);
                    }
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }
        private static void WriteVerticalPosition(BinaryWriter mainWriter, VerticalPosition vp)
        {
            // Unlimited and Invalid are both stored as the Altitude type, with int.MaxValue and
            // int.MinValue as the value. Other positions store their own type byte and value.
            if (vp == VerticalPosition.Unlimited)
            {
                mainWriter.Write((byte)VerticalPositionType.Altitude);
                mainWriter.Write(int.MaxValue);
            }
            else if (vp == VerticalPosition.Invalid)
            {
                mainWriter.Write((byte)VerticalPositionType.Altitude);
                mainWriter.Write(int.MinValue);
            }
            else
            {
                mainWriter.Write((byte)vp.Type);
                mainWriter.Write(vp.Value);
            }
        }
    }
}
