using System;
using System.Collections.Generic;
using System.Linq;

namespace CSEngine
{
    /// <summary>
    /// Simple class to hold the X and Y location of the center of the found star,
    /// the SNR, the FWHM and the roundness.
    /// </summary>
    public class Star
    {
        public float X;
        public float Y;
        public float SNR;
        public float FWHM;
        public float HFD;
        public float Roundness;
        public int StarSize;
        /// <summary>
        /// Constructor to create a new star.
        /// </summary>
        /// <param name="x">X position of the star</param>
        /// <param name="y">Y position of the star</param>
        /// <param name="snr">SNR of the star</param>
        /// <param name="fwhm">FWHM of the star</param>
        /// <param name="roundness">The roundness of the star, or circularity</param>
        public Star(float x, float y, float snr, float fwhm, float roundness, int starSize, float hfd)
        {
            this.X = x;
            this.Y = y;
            this.SNR = snr;
            this.FWHM = fwhm;
            this.HFD = hfd;
            this.Roundness = roundness;
            this.StarSize = starSize;
        }
    }

    /// <summary>
    /// A simple class to hold a found star relationship.
    /// </summary>
    public class StarRelation
    {
        public Star One;
        public Star Two;
        public float Distance;
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="one">The first star of this relation.</param>
        /// <param name="two">The second star of this relation.</param>
        /// <param name="dist">The distance between the two stars.</param>
        public StarRelation(Star one, Star two, float dist)
        {
            this.One = one;
            this.Two = two;
            this.Distance = dist;
        }
    }

    /// <summary>
    /// A class to generate, store, and compare a star Quadruple.
    /// </summary>
    public class Quadruple
    {
        /// <summary>
        /// One end of the longest star pair (A).
        /// </summary>
        public Star FirstStar;
        /// <summary>
        /// The other end of the longest star pair (B).
        /// </summary>
        public Star SecondStar;
        /// <summary>
        /// The star of the closest pair that shares a star with the longest pair (C).
        /// </summary>
        public Star ThirdStar;
        /// <summary>
        /// The remaining star (D).
        /// </summary>
        public Star FourthStar;
        /// <summary>
        /// Is this a valid quad?
        /// </summary>
        public bool IsValid;
        /// <summary>
        /// The minimum allowable circle value.
        /// </summary>
        public static double MinimumCircle = 75.0;
        /// <summary>
        /// The maximum error allowed when comparing a Quadruple.
        /// </summary>
        public static double MaximumError = 0.05f;
        /// <summary>
        /// Normalized A-B X coordinate of star C.
        /// </summary>
        public double Cx;
        /// <summary>
        /// Normalized A-B Y coordinate of star C.
        /// </summary>
        public double Cy;
        /// <summary>
        /// Normalized A-B X coordinate of star D.
        /// </summary>
        public double Dx;
        /// <summary>
        /// Normalized A-B Y coordinate of star D.
        /// </summary>
        public double Dy;
        /// <summary>
        /// The actual A-B distance.
        /// </summary>
        public double ABDist;
        /// <summary>
        /// The A-B angle.
        /// </summary>
        public double ABAngle;

        /// <summary>
        /// Constructor for the Quadruple.
        /// </summary>
        public Quadruple(Star a, Star b, Star c, Star d)
        {
            this.IsValid = true;
            //First, construct a list of the possible relations
            List<StarRelation> relations = new List<StarRelation>();
            relations.Add(new StarRelation(a, b, (float)this.FindDistance(a, b)));
            relations.Add(new StarRelation(a, c, (float)this.FindDistance(a, c)));
            relations.Add(new StarRelation(a, d, (float)this.FindDistance(a, d)));
            relations.Add(new StarRelation(b, c, (float)this.FindDistance(b, c)));
            relations.Add(new StarRelation(b, d, (float)this.FindDistance(b, d)));
            relations.Add(new StarRelation(c, d, (float)this.FindDistance(c, d)));

            //Next, figure out which of these relations has the greatest distance - this
            //is the A-B pair
            int longestDist = 0;
            int nearestNeighbor;
            int tmp = 1;
            do
            {
                if (relations[tmp].Distance > relations[longestDist].Distance)
                    longestDist = tmp;
                ++tmp;
            } while (tmp < 6);

            //Ok, now we have the index of the longest distance, meaning, we have
            //the A-B pair.  Now figure out the closest pair that shares a star with
            //the A-B pair.  Basically, I want !A, !B, but I don't know which one
            //is A yet so we'll do the best we can.
            int aInd = 0;
            int bInd = 0;
            int indexAB = 0;
            // Sentinel for the shortest-pair search; any star pair farther apart than this can
            // never be chosen as the C pair.
            float minDist = 1000000.0f;
            nearestNeighbor = 0;
            do
            {
                //We don't want to bother with comparing the longestDist to itself
                if (relations[nearestNeighbor] != relations[longestDist])
                {
                    //This pair does not contain the first star of the longest pair
                    if ((relations[nearestNeighbor].One != relations[longestDist].One &&
                        relations[nearestNeighbor].Two != relations[longestDist].One) == true)
                    {
                        //Make sure it shares a star with the longest distance and is shorter than
                        //any other possible pair.
                        if (((relations[nearestNeighbor].One == relations[longestDist].Two ||
                            relations[nearestNeighbor].Two == relations[longestDist].Two) &&
                            relations[nearestNeighbor].Distance < minDist) == true)
                        {
                            // Here the shortest neighbour touches only the second star of the
                            // longest pair, so that star becomes A (aInd 2) and C is whichever end
                            // is not it.
                            minDist = relations[nearestNeighbor].Distance;
                            indexAB = nearestNeighbor;
                            aInd = 2;
                            bInd = 1;
                            if (relations[nearestNeighbor].One == relations[longestDist].Two)
                            {
                                bInd = 2;
                            }
                        }
                    }
                    else if (relations[nearestNeighbor].Distance < minDist)
                    {
                        //This pair shares the first star of the longest pair.
                        minDist = relations[nearestNeighbor].Distance;
                        indexAB = nearestNeighbor;
                        aInd = 1;
                        bInd = 1;
                        //Take the star of the pair that is not the shared one.
                        if (relations[nearestNeighbor].One == relations[longestDist].One)
                        {
                            bInd = 2;
                        }
                    }
                }
                ++nearestNeighbor;
            } while (nearestNeighbor < 6);

            //The A-B distance needs to be at least the minimum circle in length or
            //immediately discard it.  This means that the user should zoom in a bit.
            if (relations[longestDist].Distance < Quadruple.MinimumCircle)
            {
                this.IsValid = false;
                return;
            }

            //Assign the star pair.
            if (aInd == 1)
            {
                this.FirstStar = relations[longestDist].One;
                this.SecondStar = relations[longestDist].Two;
            }
            else
            {
                this.SecondStar = relations[longestDist].One;
                this.FirstStar = relations[longestDist].Two;
            }

            if (bInd == 1)
            {
                this.ThirdStar = relations[indexAB].One;
            }
            else
            {
                this.ThirdStar = relations[indexAB].Two;
            }

            //do a little bit more determining...in the end, we need to store
            //individual stars from the quad in specific locations.
            //Grab the other star
            if (a != this.FirstStar && a != this.SecondStar && a != this.ThirdStar)
                this.FourthStar = a;
            if (b != this.FirstStar && b != this.SecondStar && b != this.ThirdStar)
                this.FourthStar = b;
            if (c != this.FirstStar && c != this.SecondStar && c != this.ThirdStar)
                this.FourthStar = c;
            if (d != this.FirstStar && d != this.SecondStar && d != this.ThirdStar)
                this.FourthStar = d;
            this.ABDist = relations[longestDist].Distance;
            //Now make the four distance relation thing work
            double distAC = relations[indexAB].Distance;
            double distAD = this.FindDistance(this.FirstStar, this.FourthStar);
            // These two results are not stored; only AC and AD feed the normalized coordinates.
            this.FindDistance(this.SecondStar, this.ThirdStar);
            this.FindDistance(this.SecondStar, this.FourthStar);
            //Find the mid point of AB
            // Either branch yields the same midpoint; for example X values 10 and 30 give 20
            // whichever star is A.
            double abX = (this.FirstStar.X - this.SecondStar.X) * 0.5 + this.SecondStar.X;
            if (this.FirstStar.X < this.SecondStar.X)
            {
                abX = (this.SecondStar.X - this.FirstStar.X) * 0.5 + this.FirstStar.X;
            }
            double abY = (this.FirstStar.Y - this.SecondStar.Y) * 0.5 + this.SecondStar.Y;
            if (this.FirstStar.Y < this.SecondStar.Y)
            {
                abY = (this.SecondStar.Y - this.FirstStar.Y) * 0.5 + this.FirstStar.Y;
            }
            //Determine if the distance from the mid to star C is <= half the AB distance
            double midToC = Math.Sqrt(Math.Pow(abY - this.ThirdStar.Y, 2) + Math.Pow(abX - this.ThirdStar.X, 2));
            if (midToC > this.ABDist * 0.5)
            {
                this.IsValid = false;
                return;
            }
            //If it is inside the AB circle, try it for D
            double midToD = Math.Sqrt(Math.Pow(abY - this.FourthStar.Y, 2) + Math.Pow(abX - this.FourthStar.X, 2));
            if (midToD > this.ABDist * 0.5)
            {
                this.IsValid = false;
                return;
            }

            //Finally, calculate the ABAngle
            // Asin alone covers only -90 to +90 degrees, so the X test below mirrors the angle
            // into the left half-plane when B lies left of A.
            double abAngle = Math.Asin((this.SecondStar.Y - this.FirstStar.Y) / this.ABDist);
            this.ABAngle = abAngle;
            if (this.SecondStar.X < this.FirstStar.X)
            {
                this.ABAngle = 3.14159265 - abAngle;
            }
            //Rotate the AC and AD angles to conform to the angle of AB with respect to horizontal
            double rotationDelta = this.ABAngle - 0.7853981625;
            double acAngle = Math.Asin((this.ThirdStar.Y - this.FirstStar.Y) / distAC);
            if (this.ThirdStar.X < this.FirstStar.X)
            {
                acAngle = 3.14159265 - acAngle;
            }
            // Same half-plane correction as for AC, so D's angle covers the full circle around A.
            double adAngle = Math.Asin((this.FourthStar.Y - this.FirstStar.Y) / distAD);
            if (this.FourthStar.X < this.FirstStar.X)
            {
                adAngle = 3.14159265 - adAngle;
            }
            //Compute the final values of this quad
            double angle = acAngle - rotationDelta;
            // Dividing by the A-B length makes the coordinates independent of scale; for example
            // AC 50 at AB 100 gives a radius of 0.5.
            this.Cx = Math.Cos(angle) * distAC / this.ABDist;
            double angle2 = adAngle - rotationDelta;
            this.Dx = Math.Cos(angle2) * distAD / this.ABDist;
            this.Cy = Math.Sin(angle) * distAC / this.ABDist;
            this.Dy = Math.Sin(angle2) * distAD / this.ABDist;
        }
        /// <summary>
        /// A simple method to calculate the distance between two stars.
        /// </summary>
        /// <param name="xOne"></param>
        /// <param name="yOne"></param>
        /// <param name="xTwo"></param>
        /// <param name="yTwo"></param>
        /// <returns></returns>
        public double FindDistance(double xOne, double yOne, double xTwo, double yTwo)
        {
            double dist = Math.Sqrt(Math.Pow(xOne - xTwo, 2) + Math.Pow(yOne - yTwo, 2));
            return dist;
        }
        /// <summary>
        /// Override function lets us pass Star classes for easier readability.
        /// </summary>
        /// <param name="one"></param>
        /// <param name="two"></param>
        /// <returns></returns>
        public double FindDistance(Star one, Star two)
        {
            return this.FindDistance(one.X, one.Y, two.X, two.Y);
        }
        /// <summary>
        /// A simple method to rotate coordinates.
        /// </summary>
        /// <param name="rotation"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="centerRotX"></param>
        /// <param name="centerRotY"></param>
        /// <param name="xRot"></param>
        /// <param name="yRot"></param>
        public static void RotateCoordinates(double rotation, double x, double y, double centerRotX, double centerRotY, ref double xRot, ref double yRot)
        {
            // Exactly zero skips the trigonometry and the center shift, so the input point is
            // returned unchanged.
            if (rotation == 0.0)
            {
                xRot = x;
                yRot = y;
            }
            else
            {
                // Standard counter-clockwise rotation about the given center: shift to the origin,
                // rotate, then shift back.
                x = x - centerRotX;
                y = y - centerRotY;
                double xNew = Math.Cos(rotation) * x;
                xRot = xNew - Math.Sin(rotation) * y;
                double yNew = Math.Sin(rotation) * x;
                yRot = Math.Cos(rotation) * y + yNew;
                xRot = xRot + centerRotX;
                yRot = yRot + centerRotY;
            }
        }
        /// <summary>
        /// A method to determine the match to the passed in Quad.  We'll do a very simple average math
        /// difference.
        /// </summary>
        public bool IsMatch(Quadruple comp)
        {
            //Both quads must be valid and every normalized coordinate within the maximum error.
            if (this.IsValid == true && comp.IsValid == true)
            {
                double diffCx = Math.Abs(this.Cx - comp.Cx);
                if (diffCx < Quadruple.MaximumError)
                {
                    double diffCy = Math.Abs(this.Cy - comp.Cy);
                    if (diffCy < Quadruple.MaximumError)
                    {
                        double diffDx = Math.Abs(this.Dx - comp.Dx);
                        if (diffDx < Quadruple.MaximumError)
                        {
                            double diffDy = Math.Abs(this.Dy - comp.Dy);
                            if (diffDy < Quadruple.MaximumError)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }
    }

   /// <summary>
    /// The match between two star quadruples.
    /// </summary>
    public class QuadrupleMatch
    {
        /// <summary>
        /// The rotation value in radians.
        /// </summary>
        public double Rotation;
        /// <summary>
        /// The scale value.
        /// </summary>
        public double Scale;
        /// <summary>
        /// The image match X offset.
        /// </summary>
        public double OffsetX;
        /// <summary>
        /// The image match Y offset.
        /// </summary>
        public double OffsetY;
        /// <summary>
        /// Whether or not this is a mirror match.
        /// </summary>
        public bool IsMirror;
        /// <summary>
        /// The error value corresponding to this value.
        /// </summary>
        public double Error;
    }
    /// <summary>
    /// Public class that holds a map of stars for use in matching and comparison.
    /// </summary>
    public class StarMap
    {
        /// <summary>
        /// The list of found stars.
        /// </summary>
        public List<Star> Stars;
        /// <summary>
        /// The list of formed quads.
        /// </summary>
        public List<Quadruple> Quadruples;
        /// <summary>
        /// The maximum number of stars that will make this map.
        /// </summary>
        public int MaxNumberStars;
        /// <summary>
        /// The number of stars in this map.
        /// </summary>
        public int NumberStars;
        /// <summary>
        /// The size of the star search box, in pixels.
        /// </summary>
        public int BoxSize;
        /// <summary>
        /// Simple public field to determine the star size.  Done only for the rotator save star.
        /// </summary>
        public int StarSize;
        /// <summary>
        /// The original "global" center coordinate for the original image
        /// this star map was created from.
        /// </summary>
        public int OriginalGlobalCenterCoordinateX;
        /// <summary>
        /// The original "global" center coordinate for the original image
        /// this star map was created from.
        /// </summary>
        public int OriginalGlobalCenterCoordinateY;
        /// <summary>
        /// The image center X and Y coordinates.
        /// </summary>
        public double ImageCenterX;
        public double ImageCenterY;

        /// <summary>
        /// Constructor - creates lists and initializes variables.
        /// </summary>
        public StarMap()
        {
            this.MaxNumberStars = 20;
            this.NumberStars = 0;
            this.BoxSize = 40;
            this.ImageCenterX = 0.0f;
            this.ImageCenterY = 0.0f;
            this.Stars = new List<Star>();
            this.Quadruples = new List<Quadruple>();
        }

        /// <summary>
        /// Method to limit the stars found in the star map.  Stars beyond the given
        /// count are removed from the end of the list.
        /// </summary>
        /// <param name="maxSize"></param>
        public void LimitStarMapSize(int maxSize)
        {
            //'Truncate the star list to a predefined size.
            if (this.Stars != null)
            {
                int theEnd = this.Stars.Count;
                // Both tests are the same condition; nothing is removed unless the list is longer
                // than maxSize.
                if (theEnd > maxSize && maxSize < theEnd)
                {
                    //'We need to erase a few stars
                    int eraseCount = theEnd - maxSize;
                    do
                    {
                        // Removes from the tail, so after sorting by SNR the strongest stars are
                        // kept.
                        this.Stars.RemoveAt(this.Stars.Count - 1);
                        --eraseCount;
                    } while (eraseCount > 0);
                    //'Done!
                }
            }
        }

        public void SortByStarSNR()
        {
            //'Sort the star map according to CurrentStar.SNR
            if (this.Stars != null && this.Stars.Count >= 2)
            {
                this.Stars.Sort(new Comparison<Star>(Module1.CompareStarSnr));
            }
        }

        /// <summary>
        /// Finds the factorial of the given integer.
        /// </summary>
        /// <param name="x">The number to find the factorial of.</param>
        private UInt64 Factorial(uint x)
        {
            UInt64 ret = 1;
            // A UInt64 result overflows without error beyond 20!, so larger inputs wrap around.
            for (UInt64 tmp = 1; tmp <= x; ++tmp)
            {
                ret = ret * tmp;
            }
            return ret;
        }
    }
}
