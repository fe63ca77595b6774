using System;
using System.Collections;
using System.Collections.Generic;


namespace Garvelix.Mapping
{
	public static class GeometryUtilities
	{
		/// <summary>
		/// Produces an area geometry which is the result of joining two circles with a tangent line.
		/// </summary>
		/// <param name="position1">Position of the first circle.</param>
		/// <param name="radius1">Radius of the first circle.</param>
		/// <param name="position2">Position of the second circle.</param>
		/// <param name="radius2">Radius of the second circle.</param>
		/// <returns>An area geometry.</returns>
		public static AreaGeometry CreateJoinedCircles(EarthPosition position1, double radius1, EarthPosition position2, double radius2)
		{
			// Candidate tangent points on circle 1 are scanned from the course minus 90 to the
			// course plus 90 in 0.01 degree steps, up to 18000 tries. The first candidate whose
			// perpendicular line passes within radius2 of position2 is used. If none qualifies,
			// the method returns null.
			double initialCourse = GreatCircle.CalculateHeading(position1, position2);
			double distance = GreatCircle.CalculateDistance(position1, position2);

			for (double c = initialCourse - 90; c < initialCourse + 90; c += 0.01)
			{
				EarthPosition pos = GreatCircle.CalculatePosition(position1, c, radius1);
				// The guide line is made four times the centre distance long, so it reaches past
				// circle 2.
				EarthPosition pointRightOfNewCourse = GreatCircle.CalculatePosition(pos, c + 90, distance * 4);

				double distanceAlongTrack;
				double distanceMargin = GreatCircle.CalculateCrossTrackError(pos, pointRightOfNewCourse, position2, out distanceAlongTrack);

				if (Math.Abs(distanceMargin) < radius2)
				{
					double headingToEntry = GreatCircle.CalculateHeading(position1, pos);
					double difference = BearingUtilities.GetDifference(headingToEntry, initialCourse - 90);

					// The entry point on circle 1 mirrors the exit point across the course line,
					// using the same angular offset on the other side.
					EarthPosition c1Entry = GreatCircle.CalculatePosition(position1, initialCourse + 90 + difference, radius1);
					EarthPosition c1Exit = pos;

					EarthPosition c2Entry = GreatCircle.CalculateIntersection(pos, c + 90, position2, c);

					headingToEntry = GreatCircle.CalculateHeading(position2, c2Entry);
					difference = BearingUtilities.GetDifference(headingToEntry, initialCourse - 90);

					EarthPosition c2Exit = GreatCircle.CalculatePosition(position2, initialCourse + 90 + difference, radius2);

					// The last step repeats c1Entry so the outline is closed.
					return new ComplexGeometry(new List<ComplexGeometryStep>
					{
						new ComplexGeometryStep(c1Entry),
						new ComplexGeometryArcStep(position1, radius1, c1Exit, true),
						new ComplexGeometryStep(c2Entry),
						new ComplexGeometryArcStep(position2, radius2, c2Exit, true),
						new ComplexGeometryStep(c1Entry)
					}.ToArray());
				}
			}

			return null;
		}


        /// <summary>
        /// Calculates the average position of the positions given.
        /// </summary>
        public static EarthPosition ComputeAveragePosition(IEnumerable<EarthPosition> positions)
        {
            // An empty sequence leaves count at 0, so both coordinates come out as NaN (0.0 / 0).
            // Longitudes are averaged as plain numbers, so 170 and -170 give 0.
            int count = 0;
            double latTotal = 0;
            double lonTotal = 0;

            foreach (EarthPosition position in positions)
            {
                latTotal += position.LatitudeInDegrees;
                lonTotal += position.LongitudeInDegrees;
                count++;
            }

            latTotal /= count;
            lonTotal /= count;

            return new EarthPosition(lonTotal, latTotal);
        }

		
		/// <summary>
		/// Computes the centroid of a polygon.
		/// </summary>
		/// <param name="coordinates">Coordinates of zones.</param>
		/// <returns>Centre of a polygon.</returns>
        public static EarthPosition ComputeCentroid(EarthPosition[] coordinates)
        {
            // Planar shoelace centroid in degrees. The ring closes through index 0, and a
            // zero-area ring divides by zero. Example: (0,0),(2,0),(2,2),(0,2) gives twiceArea 8
            // and centroid (1,1).
            int n = coordinates.Length;

            if (n < 3)
                throw new InvalidOperationException();

            double twiceArea = 0.0;
            double lat = 0.0;
            double lon = 0.0;

            for (int i = 0; i < n; ++i)
            {
                int next = ((i < (n - 1)) ? i + 1 : 0);

                double determinant = coordinates[i].LongitudeInDegrees * coordinates[next].LatitudeInDegrees -
                                        coordinates[next].LongitudeInDegrees * coordinates[i].LatitudeInDegrees;

                twiceArea += determinant; // determinant
                lon += (coordinates[next].LongitudeInDegrees + coordinates[i].LongitudeInDegrees) * determinant;
                lat += (coordinates[next].LatitudeInDegrees + coordinates[i].LatitudeInDegrees) * determinant;
            }

            // Dividing by three times the signed area cancels the winding sign, so clockwise and
            // anticlockwise rings give the same centroid.
            lon /= (twiceArea * 3);
            lat /= (twiceArea * 3);

            return new EarthPosition(lon, lat);
        }


        /// <summary>
        /// Returns true if the geometry self intersects.
        /// </summary>
        public static bool DoesSelfIntersect(AreaGeometry geometry)
        {
            EarthPosition intersection;
            return DoesSelfIntersect(geometry, out intersection);
        }


        /// <summary>
        /// Returns true if the geometry self intersects.
        /// </summary>
        public static bool DoesSelfIntersect(AreaGeometry geometry, out EarthPosition intersection)
        {
            foreach (PolygonEdge edge1 in GetEdges(geometry))
            {
                foreach (PolygonEdge edge2 in GetEdges(geometry))
                {
                    // An edge is skipped when compared with itself, recognised by identical
                    // endpoints.
                    if (edge2.Position1 == edge1.Position1 && edge2.Position2 == edge1.Position2)
                        continue;

                    if (GeometryUtilities.DoLinesIntersect(edge1.Position1, edge1.Position2, edge2.Position1, edge2.Position2, out intersection))
                    {
                        // Hits at edge1's own endpoints are ignored, so neighbouring edges that
                        // share a vertex do not count as crossings.
                        if (intersection != edge1.Position1 && intersection != edge1.Position2)
                            return true;
                    }
                }
            }

            intersection = EarthPosition.Unknown;
            return false;
        }


        /// <summary>
        /// Returns an enumeration of the edges of an area geometry.  Duplicated points are eliminated.
        /// </summary>
        private static IEnumerable<PolygonEdge> GetEdges(AreaGeometry geometry)
        {
            EarthPosition[] points = geometry.GetPointsUnfiltered();
            
            // Each ring of a HolyPolygonGeometry starts at its StartIndices entry and is walked
            // separately, so no edge joins one ring to the next.
            HolyPolygonGeometry holy = geometry as HolyPolygonGeometry;
            if (holy != null)
            {
                for (int i = 0; i < holy.StartIndices.Length; i++)
                {
                    int start = holy.StartIndices[i];
                    int count = i < holy.StartIndices.Length - 1 ? holy.StartIndices[i + 1] - start : holy.Points.Length - start;

                    foreach (var edge in GetEdges(points, start, count))
                        yield return edge;
                }
            }
            else
            {
                foreach (var edge in GetEdges(points, 0, points.Length))
                    yield return edge;
            }
        }


        /// <summary>
        /// Returns an enumeration of the edges of an area geometry.  Duplicated points are eliminated.
        /// </summary>
        private static IEnumerable<PolygonEdge> GetEdges(EarthPosition[] positions, int start, int length)
        {
            // Consecutive duplicate points are skipped. The closing edge is emitted only when the
            // last distinct point differs from the start, so an explicitly closed ring yields no
            // zero-length edge.
            EarthPosition startPosition = positions[start];
            EarthPosition previous = startPosition;

            for (int i = start + 1; i < start + length; i++)
            {
                if (positions[i] == previous)
                    continue;

                yield return new PolygonEdge { Position1 = previous, Position2 = positions[i] };
                previous = positions[i];
            }

            if (previous != startPosition)
                yield return new PolygonEdge { Position1 = previous, Position2 = startPosition };
        }


        private struct PolygonEdge
        {
            public EarthPosition Position1;
            public EarthPosition Position2;
        }
			
		
		enum RectangleEdge
		{
			Left,
			Right,
			Top,
			Bottom
		}
		



        /// <summary>
        /// Returns 1 if the rectangle is completely inside the polygon, 0 if the polygon touches or crosses the rectangle
        /// and -1 otherwise.
        /// </summary>
        public static int RectangleIsCompletelyInsidePolygon(SphereRegion bounds, EarthPosition[] polygon)
        {
            CohenSutherlandDouble clipper = new CohenSutherlandDouble(bounds);

            bool foundLeft = false;
            bool foundRight = false;
            bool foundTop = false;
            bool foundBottom = false;

            // j trails i, so every edge is visited, including the closing edge from the last point
            // to the first.
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                EarthPosition p1 = polygon[i];
                EarthPosition p2 = polygon[j];

                //If the polygon crosses the rectangle it is not completely inside.
                if (bounds.Contains(p1))
                    return 0;

                //If the polygon is on the left of test rectangle, then we set foundLeft to true
                if (p1.LongitudeInDegrees < bounds.LongitudeStart &&
                    p2.LongitudeInDegrees < bounds.LongitudeStart)
                {
                    foundLeft = true;
                    continue;
                }

                //If the polygon is on the right of test rectangle, then we set foundRight to true
                if (p1.LongitudeInDegrees > bounds.LongitudeStart + bounds.LongitudeSpan &&
                    p2.LongitudeInDegrees > bounds.LongitudeStart + bounds.LongitudeSpan)
                {
                    foundRight = true;
                    continue;
                }

                //If the polygon is below the test rectangle, then we set foundBottom to true
                if (p1.LatitudeInDegrees < bounds.FurthestSouth &&
                    p2.LatitudeInDegrees < bounds.FurthestSouth)
                {
                    foundBottom = true;
                    continue;
                }

                //If the polygon is above the test rectangle, then we set foundTop to true
                if (p1.LatitudeInDegrees > bounds.FurthestNorth &&
                    p2.LatitudeInDegrees > bounds.FurthestNorth)
                {
                    foundTop = true;
                    continue;
                }

                //If the polygon intersects the rectangle, it is not completely inside it.
                if (clipper.Clip(ref p1, ref p2))
                    return 0;
            }

            // At this point no vertex is inside the rectangle and no edge crosses it. The
            // rectangle is therefore wholly in or wholly out, and testing its north-west corner
            // decides which.
            if (GeometryUtilities.PointInPolygon(polygon, new EarthPosition(bounds.LongitudeStart, bounds.FurthestNorth)))
                return 1; //Rectangle is completely inside polygon and we can stop now.

            return -1; //Rectangle is outside polygon but still may have some boundary pixels inside it.
        }





        /// <summary>
        /// Clips a polyline to the bounds.
        /// </summary>
        public static EarthPosition[] ClipPolyline(SphereRegion bounds, EarthPosition[] v)
        {
            // Clipping compares raw longitudes against LongitudeStart plus LongitudeSpan, so
            // regions that wrap the dateline are rejected.
            if (bounds.CrossesDateline)
                throw new InvalidOperationException();

            // Each clipping pass can add points. AddPoint grows these buffers in steps of 8 when
            // they fill.
            EarthPosition[] v1 = new EarthPosition[v.Length + 8];
            EarthPosition[] v2 = new EarthPosition[v.Length + 8];

            int newCount;
            // The passes are chained, and each pass's output feeds the next. v1 and v2 alternate
            // as buffers, so the final result ends up in v2. The false argument means the last
            // point is not joined back to the first.
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Left, v, v.Length, ref v1, out newCount, false);
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Right, v1, newCount, ref v2, out newCount, false);
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Top, v2, newCount, ref v1, out newCount, false);
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Bottom, v1, newCount, ref v2, out newCount, false);

            EarthPosition[] v3 = new EarthPosition[newCount];

            Array.Copy(v2, v3, newCount);

            return v3;
        }




        ///<summary>
        /// Performs Sutherland-Hodgeman clipping on a polygon. 
        ///</summary>
        /// <param name="bounds">
        /// The rectangle into which the Sutherland-Hodgman algorithm is to clip the polygon.
        /// </param>
        /// <param name="v">
        /// The vertices of the polygon to be clipped, in a clockwise direction.
        ///</param>
        /// <returns>
        /// An array of <see cref="EarthPosition"/> structs containing the points of the clipped polygon, in a clockwise direction.
        /// </returns>
        public static EarthPosition[] SutherlandHodgman(SphereRegion bounds, EarthPosition[] v)
        {
            if (bounds.CrossesDateline)
                throw new InvalidOperationException();

            // If memory runs out, the unclipped input array is returned.
            try
            {
                EarthPosition[] v1 = new EarthPosition[v.Length + 8];
                EarthPosition[] v2 = new EarthPosition[v.Length + 8];

                int newCount;
                SutherlandHodgmanOneAxis(bounds, RectangleEdge.Left, v, v.Length, ref v1, out newCount, true);
                SutherlandHodgmanOneAxis(bounds, RectangleEdge.Right, v1, newCount, ref v2, out newCount, true);
                SutherlandHodgmanOneAxis(bounds, RectangleEdge.Top, v2, newCount, ref v1, out newCount, true);
                SutherlandHodgmanOneAxis(bounds, RectangleEdge.Bottom, v1, newCount, ref v2, out newCount, true);

                EarthPosition[] v3 = new EarthPosition[newCount];

                Array.Copy(v2, v3, newCount);

                return v3;
            }
            catch (OutOfMemoryException)
            {
                return v;
            }
        }

		private static void SutherlandHodgmanOneAxis(SphereRegion bounds, RectangleEdge edge, EarthPosition[] inputArray, int inputCount, ref EarthPosition[] outputArray, out int outputCount, bool closed)
		{
			outputCount = 0;
			if (inputCount == 0)
				return;

			// p1 starts at the last vertex, so the first step handles the closing edge from the
			// last point to the first.
			EarthPosition p1 = inputArray[inputCount - 1];
			// For open polylines, the point before the first is treated as outside. Index 0 then
			// creates no entry intercept, as the guard below ensures.
			bool p1Inside = closed ? IsInside(bounds, edge, p1) : false;

			for (int index = 0; index < inputCount; index++)
			{
				EarthPosition p2 = inputArray[index];
				bool p2Inside = IsInside(bounds, edge, p2);

				if (p2Inside)
				{
					if (!p1Inside)
					{
						if (closed || index > 0)
						{	
							AddPoint(ref outputArray, ref outputCount, LineIntercept(bounds, edge, p1, p2));
						}
					}
					AddPoint(ref outputArray, ref outputCount, p2);
				}
				else if (p1Inside)
				{
					AddPoint(ref outputArray, ref outputCount, LineIntercept(bounds, edge, p1, p2));
				}
				p1 = p2;
				p1Inside = p2Inside;
			}

		}

		private static void AddPoint(ref EarthPosition[] array, ref int pointCount, EarthPosition point)
		{
			if (pointCount == array.Length)
			{
				// The array is passed by ref because growing it replaces the caller's buffer with
				// a larger copy.
				EarthPosition[] newArray = new EarthPosition[array.Length + 8];
				Array.Copy(array, 0, newArray, 0, array.Length);
				array = newArray;
			}
			array[pointCount] = point;
			pointCount++;
		}

		private static bool IsInside(SphereRegion bounds, RectangleEdge edge, EarthPosition p)
		{
			switch (edge)
			{
				case RectangleEdge.Left:
					// Left and Bottom are inclusive, so a point on the line is inside. Right and
					// Top are exclusive, so a point on the line is outside.
					return !(p.LongitudeInDegrees < bounds.LongitudeStart);
				case RectangleEdge.Right:
					return !(p.LongitudeInDegrees >= bounds.LongitudeStart + bounds.LongitudeSpan);
				case RectangleEdge.Top:
					return !(p.LatitudeInDegrees >= bounds.FurthestNorth);
				case RectangleEdge.Bottom:
					return !(p.LatitudeInDegrees < bounds.FurthestSouth);
				default:
					throw new ArgumentException("edge");
			}
		}

		private static EarthPosition LineIntercept(SphereRegion bounds, RectangleEdge edge, EarthPosition a, EarthPosition b)
		{
            // Identical points return early, before the zero-difference checks below.
            if (a == b)
                return a;

			switch (edge)
			{
				case RectangleEdge.Bottom:
                    if (b.LatitudeInDegrees == a.LatitudeInDegrees)
                        throw new ArgumentException("no intercept found");

					// Linear interpolation along the edge. Example: a=(0,0), b=(10,10) with
					// FurthestSouth 5 gives (5,5).
					return new EarthPosition(a.LongitudeInDegrees + (b.LongitudeInDegrees - a.LongitudeInDegrees) *
						(bounds.FurthestSouth - a.LatitudeInDegrees) / (b.LatitudeInDegrees - a.LatitudeInDegrees),
						bounds.FurthestSouth);
				case RectangleEdge.Left:
                    if (b.LongitudeInDegrees == a.LongitudeInDegrees)
                        throw new ArgumentException("no intercept found");

					return new EarthPosition(bounds.LongitudeStart, a.LatitudeInDegrees + (b.LatitudeInDegrees - a.LatitudeInDegrees) *
						(bounds.LongitudeStart - a.LongitudeInDegrees) / (b.LongitudeInDegrees - a.LongitudeInDegrees));
				case RectangleEdge.Right:
                    if (b.LongitudeInDegrees == a.LongitudeInDegrees)
                        throw new ArgumentException("no intercept found");

					double longitudeRight = bounds.LongitudeStart + bounds.LongitudeSpan;
					return new EarthPosition(longitudeRight, a.LatitudeInDegrees + (b.LatitudeInDegrees - a.LatitudeInDegrees) *
						(longitudeRight - a.LongitudeInDegrees) / (b.LongitudeInDegrees - a.LongitudeInDegrees));
				case RectangleEdge.Top:
                    if (b.LatitudeInDegrees == a.LatitudeInDegrees)
                        throw new ArgumentException("no intercept found");

					return new EarthPosition(a.LongitudeInDegrees + (b.LongitudeInDegrees - a.LongitudeInDegrees) *
						(bounds.FurthestNorth - a.LatitudeInDegrees) / (b.LatitudeInDegrees - a.LatitudeInDegrees),
						bounds.FurthestNorth);
			}

			throw new ArgumentException("no intercept found");

		}

		public static bool ArePositionsClose(EarthPosition position1, EarthPosition position2, double threshold)
		{
			// For thresholds under 6, points whose combined coordinate difference exceeds 0.1
			// degrees are rejected without a great-circle calculation. Thresholds of 6 or more
			// always compute the distance.
			if (threshold < 6 && 
				Math.Abs(position2.LongitudeInDegrees - position1.LongitudeInDegrees) +
				Math.Abs(position2.LatitudeInDegrees - position1.LatitudeInDegrees) > 0.1)
				return false;
			
			double distance = GreatCircle.CalculateDistance(position1, position2);
			return distance < threshold;
		}


		/// <summary>
		/// Uses the Douglas-Peucker algorithm to reduce the number of points (vertices) that make up a polyline.
		/// </summary>
		/// <param name="points">A list of points that form a polyline.</param>
		/// <param name="firstPoint">The index of the first (starting) point.</param>
		/// <param name="lastPoint">The index of the last (ending) point.</param>
		/// <param name="pointsTracker">A <see cref="BitArray"/> of the same length as <see paramref="points"/>,
		/// to provide temporary storage for the algorithm to keep track of the points that should be kept.
		/// If null, one is created.</param>
		/// <returns>An array of points.</returns>
		public static EarthPosition[] ReduceLineComplexity(
			EarthPosition[] points,
			int firstPoint, int lastPoint,
			BitArray pointsTracker,
			double tolerance)
		{
			if (null == points) throw new ArgumentNullException("points");
		
			//remove any duplicated points
			while (lastPoint > 0 && points[firstPoint].Equals(points[lastPoint])) lastPoint--;

			//if almost no points, nothing to simplify
			if(lastPoint - firstPoint < 3) 
			{
				//copy array
				EarthPosition[] returnedPointListEarly = new EarthPosition[lastPoint - firstPoint+1];
				// Trailing points equal to the first (a closed ring) are trimmed first. Three or
				// fewer remaining points are returned as an unreduced copy.
				Array.Copy(points, firstPoint, returnedPointListEarly, 0, returnedPointListEarly.Length);
				return returnedPointListEarly;				
			}
		
			//create a tracker if this is the first entry in recursion
			if (null == pointsTracker)
				pointsTracker = new BitArray(points.Length);
			else
			{
				// A supplied tracker must hold at least points.Length bits. It is cleared so it
				// can be reused between calls.
				if (pointsTracker.Length < points.Length)
					throw new ArgumentException("Insufficient capacity in points tracker", "pointsTracker");
				//set all to false
				pointsTracker.SetAll(false);
			}

			//mark the first and last points to be kept
			pointsTracker[firstPoint] = true;
			// Both endpoints are always kept, which is why the counter starts at 2.
			pointsTracker[lastPoint] = true;

			int keptPointsCounter = 2;//already kept 2 points

			//kick off the reduction
			DouglasPeuckerReduction(
				points,
				firstPoint, lastPoint,
				tolerance,
				pointsTracker,
				ref keptPointsCounter);

			//create the result array
			EarthPosition[] returnedPointList = new EarthPosition[keptPointsCounter];
			// The tracker is scanned in index order, so kept points keep their original order.
			int returnIndex = 0;
			//copy points to the result
			for (int pointIndex = firstPoint; pointIndex <= lastPoint; ++pointIndex)
			{
				if (pointsTracker[pointIndex] == true)
				{
					returnedPointList[returnIndex++] = points[pointIndex];
				}
			}

			return returnedPointList;
		}

		/// <summary>
		/// Uses the Douglas-Peucker algorithm to reduce the number of points (vertices) that make up a polyline.
		/// </summary>
		/// <param name="points">A list of points that form a polyline.</param>
		/// <param name="firstPoint">The index of the first (starting) point.</param>
		/// <param name="lastPoint">The index of the last (ending) point.</param>
		/// <param name="pointIndicesToKeep">A <see cref="BitArray"/> of the same length as <see paramref="points"/>,
		/// to provide temporary storage for the algorithm to keep track of the points that should be kept.</param>
		public static void DouglasPeuckerReduction(
			EarthPosition[] points,
			int firstPoint, int lastPoint,
			double tolerance,
			BitArray pointIndicesToKeep,
			ref int keptPointsCounter)
		{
				// The distance of each point from the chord between the current endpoints is
				// measured. Index 0 is never chosen as a split point.
				double maximumError = 0.0;
				int maximumDistanceIndex = 0;

					for(int index=firstPoint; index < lastPoint; ++index)
					{
						double distance = Math.Abs(GreatCircle.CalculateCrossTrackError(points[firstPoint], points[lastPoint], points[index]));

					if(distance > maximumError)
					{
						maximumError		 = distance;
						maximumDistanceIndex = index;
					}
				}
				//If the farthest point is greater than tolerance....
			if(maximumError > tolerance && maximumDistanceIndex != 0)
				{
				    // Each split index lies strictly between the endpoints, so it is marked and
				    // counted once. Both halves share it as an endpoint.
				    pointIndicesToKeep[maximumDistanceIndex] = true;
				    keptPointsCounter += 1;

					//...recursively call this routine on the sub-list to the left
					DouglasPeuckerReduction(
						points,
						firstPoint, maximumDistanceIndex,
						tolerance,
						pointIndicesToKeep,
					ref	keptPointsCounter);

					//...recursively call this routine on the sub-list to the right
					DouglasPeuckerReduction(
						points,
						maximumDistanceIndex, lastPoint,
						tolerance,
						pointIndicesToKeep,
					ref	keptPointsCounter);
				}
		}



        /// <summary>
		/// Uses the Douglas-Peucker algorithm to reduce the number of points (vertices) that make up a polyline.
		/// </summary>
		/// <param name="points">A list of points that form a polyline.</param>
		/// <param name="tolerance">The largest distance a removed point may lie from the simplified line.</param>
		/// <param name="fast">Whether to use a planar distance approximation instead of the cross track error.</param>
		/// <returns>An array of points.</returns>
		public static EarthPosition[] ReduceLineComplexity(EarthPosition[] points, double tolerance, bool fast)
		{
		    // Null input, or fewer than 3 points, is returned as the same instance.
		    if (points == null || points.Length < 3)
                return points;

		    // remove any duplicated points
			int firstPoint = 0;
			int lastPoint = points.Length - 1;

            while (lastPoint > 0 && points[firstPoint].Equals(points[lastPoint])) lastPoint--;

			var pointIndexsToKeep = new List<int>(points.Length);
            pointIndexsToKeep.Add(firstPoint);
		    // When the check below returns early, the caller gets the original array, including
		    // any trailing duplicates.
		    pointIndexsToKeep.Add(lastPoint);

		    if (lastPoint - firstPoint < 3)
                return points;

		    // NaN is passed for maximumDistanceBetweenPoints. The recursion only forwards that
		    // value.
		    DouglasPeuckerReduction(
				points,
				firstPoint, lastPoint,
				tolerance,
                double.NaN,
				ref pointIndexsToKeep,
                fast);

		    EarthPosition[] returnedPoints = new EarthPosition[pointIndexsToKeep.Count];
            // Indices are appended in recursion order, not path order. Sorting restores the order
            // along the line.
            pointIndexsToKeep.Sort();

		    for (int i=0; i<pointIndexsToKeep.Count; i++)
                returnedPoints[i] = points[pointIndexsToKeep[i]];

		    return returnedPoints;
		}



		/// <summary>
		/// Uses the Douglas-Peucker algorithm to reduce the number of points (vertices) that make up a polyline.
		/// </summary>
		/// <param name="points">A list of points that form a polyline.</param>
		/// <param name="firstPoint">The index of the first (starting) point.</param>
		/// <param name="lastPoint">The index of the last (ending) point.</param>
		/// <param name="pointIndexsToKeep">A list that receives the indices of the points that should be kept.</param>
		public static void DouglasPeuckerReduction(
			EarthPosition[] points,
			int firstPoint, int lastPoint,
			double tolerance,
            double maximumDistanceBetweenPoints,
			ref List<int> pointIndexsToKeep,
            bool fast)
		{
				double maximumError = 0.0;
				int maximumDistanceIndex = 0;

					for(int index=firstPoint; index < lastPoint; ++index)
					{
				// The fast mode measures planar distance in degrees, while the other mode uses the
				// great-circle cross-track error. The tolerance must be in the unit of whichever
				// mode is chosen.
				double distance = fast
				                      ? PerpendicularDistanceFast(points[firstPoint], points[lastPoint], points[index])
				                      : Math.Abs(GreatCircle.CalculateCrossTrackError(points[firstPoint], points[lastPoint], points[index]));

					if(distance > maximumError)
					{
						maximumError		 = distance;
						maximumDistanceIndex = index;
					}
				}
				//If the farthest point is greater than tolerance....
			if(maximumError > tolerance && maximumDistanceIndex != 0)
				{
                    pointIndexsToKeep.Add(maximumDistanceIndex);

					//...recursively call this routine on the sub-list to the left
					DouglasPeuckerReduction(
						points,
						firstPoint, maximumDistanceIndex,
						tolerance,
                        maximumDistanceBetweenPoints,
						ref pointIndexsToKeep,
                        fast);

					//...recursively call this routine on the sub-list to the right
					DouglasPeuckerReduction(
						points,
						maximumDistanceIndex, lastPoint,
						tolerance,
                        maximumDistanceBetweenPoints,
						ref pointIndexsToKeep,
                        fast);
				}
		}






		/// <summary>
		/// performs the perpendicular distance calculation
		/// </summary>
		/// <param name="Point1">first point in reference line</param>
		/// <param name="Point2">second point in reference line</param>
		/// <param name="Point">point whose distance is to be measured</param>
		/// <returns>perpendicular distance of Point from the line formed by Point1 and Point2</returns>
		public static double PerpendicularDistanceFast(
			EarthPosition Point1,
			EarthPosition Point2,
			EarthPosition Point)
		{
			// Area = |(1/2)(x1y2 + x2y3 + x3y1 - x2y1 - x3y2 - x1y3)|   *Area of triangle
			// Base = v((x1-x2)²+(y1-y2)²)								*Base of Triangle*
			// Area = .5*Base*H                                          *Solve for height
			// Height = Area/.5/Base


			double area = Math.Abs(.5 * (Point1.LongitudeInDegrees * Point2.LatitudeInDegrees + Point2.LongitudeInDegrees * Point.LatitudeInDegrees + Point.LongitudeInDegrees * Point1.LatitudeInDegrees - Point2.LongitudeInDegrees * Point1.LatitudeInDegrees - Point.LongitudeInDegrees * Point2.LatitudeInDegrees - Point1.LongitudeInDegrees * Point.LatitudeInDegrees));
			// Example: Point1 (0,0), Point2 (4,0), Point (2,3) give area 6, base 4 and height 3.
			// Coincident reference points give 0/0, which is NaN.
			double bottom = Math.Sqrt(Math.Pow((Point1.LongitudeInDegrees - Point2.LongitudeInDegrees), 2) + Math.Pow((Point1.LatitudeInDegrees - Point2.LatitudeInDegrees), 2));

			return (area / bottom * 2);
		}



		/// <summary>
		/// Returns whether a position is inside the polygon.
		/// </summary>
		public static bool PointInPolygon(EarthPosition[] points, EarthPosition position)
		{
			bool inside = false;
			for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
			{
				// Even-odd ray cast counting edge crossings east of the position. The half-open
				// latitude test counts a shared vertex once, and it also guarantees the two
				// latitudes differ before dividing.
				if ((((points[i].LatitudeInDegrees <= position.LatitudeInDegrees) && (position.LatitudeInDegrees < points[j].LatitudeInDegrees))
					|| ((points[j].LatitudeInDegrees <= position.LatitudeInDegrees) && (position.LatitudeInDegrees < points[i].LatitudeInDegrees))) &&
					(position.LongitudeInDegrees < (points[j].LongitudeInDegrees - points[i].LongitudeInDegrees) * (position.LatitudeInDegrees - points[i].LatitudeInDegrees) / (points[j].LatitudeInDegrees - points[i].LatitudeInDegrees) + points[i].LongitudeInDegrees))
					inside = !inside;
			}
			return inside;
		}



        /// <summary>
        /// Returns the position on the polygon line of the course.
        /// </summary>
        public static EarthPosition FindPolygonLineIntersection(EarthPosition[] polygon, CourseBase course)
        {
            // The course is sampled into segments. The crossing nearest to course.Start wins, and
            // EarthPosition.Unknown is returned if there is none.
            EarthPosition[] coursePoints = course.GetPositions(0.1);

            EarthPosition closestIntersection = EarthPosition.Unknown;
            double distanceToIntersection = Double.MaxValue;

            for (int index = 0, lastIndex = polygon.Length - 1; index < polygon.Length; lastIndex = index++)
            {
                for (int i = 0; i < coursePoints.Length - 1; i++)
                {
                    EarthPosition intersection;
                    if (GeometryUtilities.DoLinesIntersect(
                        polygon[index],
                        polygon[lastIndex],
                        coursePoints[i],
                        coursePoints[i + 1],
                        out intersection))
                    {
                        double distance = GreatCircle.CalculateDistance(course.Start, intersection);
                        if (distance < distanceToIntersection)
                        {
                            distanceToIntersection = distance;
                            closestIntersection = intersection;
                        }
                    }
                }
            }

            return closestIntersection;
        }





        /// <summary>
        /// Returns true if the two geometries intersect each other.  The behaviour is undefined if one or both geometries self-intersect.
        /// </summary>
        public static bool DoGeometriesIntersect(AreaGeometry geometry1, AreaGeometry geometry2)
        {
            // Disjoint clipping regions end the test before any per-point work.
            SphereRegion r1 = geometry1.ClippingRegion;
            if (!r1.IntersectsWith(geometry2.ClippingRegion))
                return false;

            var points1 = MultiplePointsGeometry.GetPointsAdjustedForDateline(geometry1.GetPointsUnfiltered(), geometry1.CrossesDateline);
            var points2 = MultiplePointsGeometry.GetPointsAdjustedForDateline(geometry2.GetPointsUnfiltered(), geometry2.CrossesDateline);

            //Check whether one geometry contains a vertex of the other
            foreach (EarthPosition point in points2)
            {
                if (geometry1.ContainsPosition(point))
                    return true;
            }

            foreach (EarthPosition point in points1)
            {
                if (geometry2.ContainsPosition(point))
                    return true;
            }

            //Run a line intersection test for all line segments between the two

            for (int i = 0, j = points1.Length - 1; i < points1.Length; j = i++)
            {
                EarthPosition p1start = points1[i];
                EarthPosition p1finish = points1[j];

                for (int k = 0, m = points2.Length - 1; k < points2.Length; m = k++)
                {
                    EarthPosition p2start = points2[k];
                    EarthPosition p2finish = points2[m];

                    EarthPosition intersection;

                    if (DoLinesIntersect(p1start, p1finish, p2start, p2finish, out intersection))
                        return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Returns true if the line p3 to p4 interects with the line p1 to p2.
        /// </summary>
        public static bool DoLinesIntersect(EarthPosition line1start, EarthPosition line1finish, EarthPosition line2start, EarthPosition line2finish, out EarthPosition intersection)
        {
            // Segments that are parallel or collinear give a zero denominator and report no
            // intersection. Endpoints count as hits.
            intersection = EarthPosition.Unknown;

            double p1x = line1start.LongitudeInDegrees;
            double p2x = line1finish.LongitudeInDegrees;
            double p3x = line2start.LongitudeInDegrees;
            double p4x = line2finish.LongitudeInDegrees;

            double p1y = line1start.LatitudeInDegrees;
            double p2y = line1finish.LatitudeInDegrees;
            double p3y = line2start.LatitudeInDegrees;
            double p4y = line2finish.LatitudeInDegrees;

            double denom = (p4y - p3y) * (p2x - p1x) - (p4x - p3x) * (p2y - p1y);
            if (denom == 0) return false;

            double ua = ((p2x - p1x) * (p1y - p3y) - (p2y - p1y) * (p1x - p3x)) / denom;
            if (ua < 0 || ua > 1.0f) return false;

            double ub = ((p4x - p3x) * (p1y - p3y) - (p4y - p3y) * (p1x - p3x)) / denom;
            if (ub < 0 || ub > 1.0f) return false;

            double offsetX = p1x + ub * (p2x - p1x);
            double offsetY = p1y + ub * (p2y - p1y);

            intersection = new EarthPosition(offsetX, offsetY);
            return true;
        }


        /// <summary>
        /// Returns the number of points used to make up an arbitrary circle with the specified radius, to ensure the level of detail along the lat axis is acceptable.
        /// </summary>
        public static int GetCirclePointCount(double radiusNm)
		{
			// Under 5 gives 36 points. From 5 to under 10, points are spaced 0.8 apart. From 10 to
			// under 40, points are spaced 1 apart. From 40 up gives 250 points. Example: radius 20
			// gives ceil(125.66) = 126.
			if (radiusNm < 5)
				return 36;

			double milesPerPoint = 1.0;
			if (radiusNm < 10)
				milesPerPoint *= 0.8;
			if (radiusNm >= 40)
				return 250;

			return (int) Math.Ceiling((Math.PI*2*radiusNm)/milesPerPoint);
		}


		private static bool DetectAndRemoveIntersections(List<EarthPosition> positions, int startVertex)
        {
            // The edge from startVertex to the next vertex is tested against each non-adjacent
            // edge around the ring. On the first hit, the vertices between the two edges are
            // removed and the intersection point is inserted after startVertex.
            EarthPosition p1 = positions[startVertex];
            EarthPosition p2 = positions[GetNextIndex(positions, startVertex)];

            EarthPosition intersection;
            int previousStart = startVertex == 0 ? positions.Count - 1 : startVertex - 1;
            // This points two vertices back, so the scan stops before the edge that ends at
            // startVertex, which is adjacent.
            previousStart = previousStart == 0 ? positions.Count - 1 : previousStart - 1;

            for (int i = GetNextIndex(positions, GetNextIndex(positions, startVertex)); i != -1; i = GetNextIndex(positions, i))
            {
                if (GeometryUtilities.DoLinesIntersect(p1,
                    p2, positions[i],
                    positions[GetNextIndex(positions, i)],
                    out intersection))
                {
                    if (startVertex < positions.Count - 1)
                    {
                        if (i > startVertex)
                            positions.RemoveRange(startVertex + 1, i - startVertex);
                        else
                            positions.RemoveRange(startVertex + 1, positions.Count - startVertex - 1);
                    }

                    // When the hit edge lies before startVertex, the wrapped-around prefix is
                    // removed and startVertex is shifted to match.
                    if (i < startVertex)
                    {
                        positions.RemoveRange(0, i + 1);
                        startVertex -= (i + 1);
                    }

                    positions.Insert(startVertex + 1, intersection);

                    return true;
                }

                if (i == previousStart)
                    break;
            }
            return false;
        }

        private static int GetNextIndex(Array array, int i)
        {
            if (i == array.Length - 1)
                return 0;
            return i + 1;
        }

        private static int GetNextIndex(IList list, int i)
        {
            if (i == list.Count - 1)
                return 0;
            return i + 1;
        }


		/// <summary>
		/// This is an exact, ordered comparison. The same ring with a different start point or
		/// direction is not identical.
		/// </summary>
		public static bool ArePolygonsIdentical(EarthPosition[] positions, EarthPosition[] positions2)
		{
			if (positions.Length != positions2.Length)
				return false;
				
			for (int i=0; i<positions.Length; i++)
			{
				if (positions[i] != positions2[i])
					return false;
			}

			return true;
		}



		/// <summary>
		/// Determines if the [innerPolygon] is fully located within the [outerPolygon].
		/// </summary>
		/// <returns></returns>
		public static bool PolygonInPolygon(EarthPosition[] outerPolygon, EarthPosition[] innerPolygon)
		{
			//Run a bounding box test
			SphereRegion outerSphereRegion = new SphereRegion(outerPolygon);
			SphereRegion innerSphereRegion = new SphereRegion(innerPolygon);

			// Bounding-region containment is a cheap rejection before ray casting.
			if (!outerSphereRegion.Contains(innerSphereRegion))
				return false;

			//Run a ray-casting test for each point in the inner polygon
			foreach (EarthPosition position in innerPolygon)
			{
				if (!PointInPolygon(outerPolygon, position))
					return false;
			}

			//Run another test on the other way around.
			foreach (EarthPosition position in outerPolygon)
			{
                // Any outer vertex inside the inner polygon means the inner polygon is not fully
                // enclosed.
                if (PointInPolygon(innerPolygon, position))
					return false;
			}

			return true;
		}


		/// <summary>
		/// Computes the approximate area of the given polygon, in square miles. The area is always greater than (or equal to) zero.
		/// </summary>
		/// <param name="polygon">A polygon.</param>
		/// <returns>The area in square miles.</returns>
		public static double AreaOfPolygonInMiles(EarthPosition[] polygon)
		{
			// Only the first vertex's latitude enters the cosine factor.
			return AreaOfPolygon(polygon) * Math.Cos(polygon[0].LatitudeInRadians) * 4767.0; // in square miles
		}


		/// <summary>
		/// Computes the area of the given polygon, in degrees. The area is always greater than (or equal to) zero.
		/// </summary>
		/// <param name="polygon">A polygon.</param>
		/// <returns>The area in square arc degrees.</returns>
		public static double AreaOfPolygon(EarthPosition[] polygon)
		{
			// Shoelace formula in degrees, with the closing edge term added first. Example: a 2 by
			// 2 square gives 4.
			if (polygon.Length < 3)
				throw new ArgumentException("polygon");
			else
			{
				// initialize the polygon area to the last point, and the first point (i.e. close the polygon)...
				double polygonArea = GetDeterminant(polygon[polygon.Length - 1].LongitudeInDegrees, polygon[polygon.Length - 1].LatitudeInDegrees, polygon[0].LongitudeInDegrees, polygon[0].LatitudeInDegrees);

				// ... then continue adding the segments as varying widths of the polygon we come across...
				for (int loop = 1; loop < polygon.Length; loop++)
				{
					polygonArea += GetDeterminant(polygon[loop - 1].LongitudeInDegrees, polygon[loop - 1].LatitudeInDegrees, polygon[loop].LongitudeInDegrees, polygon[loop].LatitudeInDegrees);
				}

				// we always return a positive value
				return Math.Abs(polygonArea / 2.0);
			}
		}



		/// <summary>
		/// Computes the cross product of the given arguments as co-ordinates to describe two points or vectors.
		/// </summary>
		private static double GetDeterminant(double x1, double y1, double x2, double y2)
		{
			return x1 * y2 - x2 * y1;
		}



		/// <summary>
		/// Determines whether the given polygon travels clockwise, or anti-clockwise, by summing the turns between its edges.
		/// </summary>
		/// <param name="polygon">The polygon to test.</param>
		/// <returns>
		/// <see cref="PolygonDirection.Clockwise"/> if the polygon travels clockwise, and <see cref="PolygonDirection.Anticlockwise"/>
		/// if the polygon travels anti-clockwise.
		/// </returns>
		public static PolygonDirection GetPolygonDirection(EarthPosition[] polygon)
		{
			// Heading changes are summed at every vertex. A positive total means clockwise, and
			// zero or negative means anticlockwise.
			float totalTurn = 0f;
			int i = 0;

			for (int j = polygon.Length - 1; i < polygon.Length; j = i++)
			{
				double headingIn = GreatCircle.CalculateHeading(polygon[j], polygon[i]);
				double headingOut = GreatCircle.CalculateHeading(polygon[i], (i == polygon.Length - 1) ? polygon[0] : polygon[i + 1]);
				totalTurn = totalTurn + (float)(BearingUtilities.GetDifference(headingIn, headingOut));
			}

			if (totalTurn > 0f)
				return PolygonDirection.Clockwise;

			return PolygonDirection.Anticlockwise;
		}




        /// <summary>
        /// Adds intermediate points to lines that are longer than <paramref name="smallestDistance"/>, starting at that distance
        /// and continuing at unit steps along the line.
        /// </summary>
        public static EarthPosition[] EnsureSmallestLineDistance(EarthPosition[] input, double smallestDistance)
        {
            List<EarthPosition> output = new List<EarthPosition>(input.Length);

            // Empty input throws here. Each original point is kept, with intermediate points
            // inserted before it.
            EarthPosition oldPosition = input[0];
            output.Add(oldPosition);

            for (int i = 1; i < input.Length; i++)
            {
                double distance = GreatCircle.CalculateDistance(oldPosition, input[i]);

                if (distance > smallestDistance)
                {
                    double course = GreatCircle.CalculateHeading(oldPosition, input[i]);

                    // Inserted points start at smallestDistance and step by 1. Example: a leg of
                    // 3.5 with smallestDistance 1 adds points at 1, 2 and 3.
                    for (double distanceAlong = smallestDistance; distanceAlong < distance; distanceAlong+= 1.0)
                        output.Add(GreatCircle.CalculatePosition(oldPosition, course, distanceAlong));
                }

                oldPosition = input[i];
                output.Add(oldPosition);
            }

            return output.ToArray();
        }


		/// <summary>
		/// True when one longitude is west of -90 and the other lies more than 180 east of it, or
		/// the mirror case east of 90. Example: 170 and -170 give true, and 10 and -100 give false.
		/// </summary>
		public static bool CrossesDateline(double longitudeDegrees1, double longitudeDegrees2)
		{
			// Dateline between [p2] and [p1]...

			if (longitudeDegrees2 < -90 && longitudeDegrees1 > longitudeDegrees2 + 180) return true;
			if (longitudeDegrees1 < -90 && longitudeDegrees2 > longitudeDegrees1 + 180) return true;

			// Dateline between [p1] and [p2]...

			if (longitudeDegrees2 > 90 && longitudeDegrees1 < longitudeDegrees2 - 180) return true;
			if (longitudeDegrees1 > 90 && longitudeDegrees2 < longitudeDegrees1 - 180) return true;

			return false;
		}

		
		/// <summary>
		/// Finds the total length of the points.
		/// </summary>
		public static double MeasureLineLength(EarthPosition[] points)
		{
			double distance = 0;

			for (int i = 1; i < points.Length; i++)
				distance += GreatCircle.CalculateDistance(points[i-1], points[i]);

			return distance;
		}

        
    }

}
