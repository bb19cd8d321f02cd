using System;
using System.Collections.Generic;

namespace CSEngine
{
    /// <summary>
    /// Class to store the map match results.
    /// </summary>
    public class StarMapMatch
    {
        /// <summary>
        /// The reference star map.
        /// </summary>
        public StarMap Reference;
        /// <summary>
        /// The star map to compare to the reference.
        /// </summary>
        public StarMap Compare;
        /// <summary>
        /// The list of quad matches.
        /// </summary>
        public List<QuadrupleMatch> QuadrupleMatches;
        /// <summary>
        /// The globally calculated match.
        /// </summary>
        public QuadrupleMatch GlobalMatch;
        /// <summary>
        /// The Comp ID of this star map match that determines its position in the evaluation queue.
        /// </summary>
        public int CompID;
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="refr"></param>
        /// <param name="comp"></param>
        /// <param name="compID"></param>
        public StarMapMatch(StarMap refr, StarMap comp, int compID)
        {
            this.Reference = refr;
            this.Compare = comp;
            this.CompID = compID;
            this.QuadrupleMatches = new List<QuadrupleMatch>();
        }
        /// <summary>
        /// Method that Removes any Quadruple matches that have an erroneous offset, i.e. an
        /// X or Y offset larger than the given maximum.
        /// </summary>
        /// <param name="maxOffset"></param>
        public void RemoveLargeOffsets(int maxOffset)
        {
            //Remove any matches whose X or Y offset exceeds the allowed maximum.
            if (this.QuadrupleMatches != null && this.QuadrupleMatches.Count >= 1)
            {
                // Walks backwards so removing an entry does not shift the indexes still to be
                // visited.
                for (int ctr = QuadrupleMatches.Count - 1; ctr > -1; ctr--)
                {
                    if (Math.Abs(this.QuadrupleMatches[ctr].OffsetX) > maxOffset || Math.Abs(this.QuadrupleMatches[ctr].OffsetY) > maxOffset)
                    {
                        // Remove finds and deletes the first equal object; because this is a
                        // reference type, that is the entry at this index.
                        QuadrupleMatches.Remove(this.QuadrupleMatches[ctr]);
                    }
                }
            }
        }
        /// <summary>
        /// Method that sorts the Quadruple matches according to the error.
        /// </summary>
        public void SortByError()
        {
            //Sort the matches according to their amount of error.
            if (this.QuadrupleMatches != null && this.QuadrupleMatches.Count >= 2)
            {
                this.QuadrupleMatches.Sort(new Comparison<QuadrupleMatch>(Module1.CompareQuadrupleError));
            }
        }
        public bool Match()
        {
            //This method does the actual comparison, adding the matching
            //Quad structures to the QuadMatches list.  If any are added
            //to the list, it returns true.  If not, well then the images
            //can't be matched.
            if (this.Reference.Quadruples.Count != 0 && this.Compare.Quadruples.Count != 0)
            {
                for (int ctr = 0; ctr < this.Reference.Quadruples.Count; ++ctr)
                {
                    for (int ctr2 = 0; ctr2 < this.Compare.Quadruples.Count; ++ctr2)
                    {
                        //Is this a match, then create a match object and insert it into our matches list
                        if (this.Reference.Quadruples[ctr].IsMatch(this.Compare.Quadruples[ctr2]))
                        {
                            //Add a new match and calculate the appropriate error (diff) values.
                            QuadrupleMatch addMe = new QuadrupleMatch();
                            // Added before its fields are filled; it is the same object either
                            // way, so later assignments still reach the list.
                            QuadrupleMatches.Add(addMe);
                            // Compare length over reference length; for example AB 120 against 100
                            // gives 1.2.
                            double Scale = this.Compare.Quadruples[ctr2].ABDist / this.Reference.Quadruples[ctr].ABDist;
                            addMe.Scale = Scale;
                            
                            // Difference of the two AB angles, in radians, since both use the same
                            // angle convention.
                            addMe.Rotation = Reference.Quadruples[ctr].ABAngle - Compare.Quadruples[ctr2].ABAngle;
                            addMe.OffsetX = Reference.Quadruples[ctr].FirstStar.X - Compare.Quadruples[ctr2].FirstStar.X / Scale;
                            addMe.OffsetY = Reference.Quadruples[ctr].FirstStar.Y - Compare.Quadruples[ctr2].FirstStar.Y / Scale;
                            
                            //Fine Tuned Offset Calculation
                            double rotatedX = 0.0, rotatedY = 0.0;
                            // Undoes the rotation of the compare A star about the compare image
                            // center before the offset is taken, replacing the rough offset above.
                            Quadruple.RotateCoordinates(addMe.Rotation, Compare.Quadruples[ctr2].FirstStar.X, Compare.Quadruples[ctr2].FirstStar.Y, Compare.ImageCenterX, Compare.ImageCenterY, ref rotatedX, ref rotatedY);
                            // The stored Scale is reset to 1, yet the local Scale is still used to
                            // divide the offsets below.
                            addMe.Scale = 1.0;
                            addMe.OffsetX = (Reference.Quadruples[ctr].FirstStar.X - rotatedX / Scale);
                            addMe.OffsetY = (Reference.Quadruples[ctr].FirstStar.Y - rotatedY / Scale);
                            //End of Fine Tuned Offset Calculation
                            
                            double diffCx = Reference.Quadruples[ctr].Cx - Compare.Quadruples[ctr2].Cx;
                            double diffCy = Reference.Quadruples[ctr].Cy - Compare.Quadruples[ctr2].Cy;
                            double diffDx = Reference.Quadruples[ctr].Dx - Compare.Quadruples[ctr2].Dx;
                            // Error is the sum of the four absolute coordinate differences; each
                            // is under MaximumError, so the total is below 0.2.
                            addMe.Error = Math.Abs(Reference.Quadruples[ctr].Dy - Compare.Quadruples[ctr2].Dy) + (Math.Abs(diffCx) + Math.Abs(diffCy) + Math.Abs(diffDx));
                        }
                    }
                }
                if (this.QuadrupleMatches.Count > 0)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
    }
}
