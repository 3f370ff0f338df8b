/*
 * Holds a one-dimensional span of floats given by a start and an end. The span can be moved as a
 * whole or resized from its start. Spans are ordered by their start alone.
 */
using System;

namespace Bedrock.Snapping
{
    public struct FloatRange : IComparable<FloatRange>, IComparable
    {
        public float Start { get; set; }
        public float End { get; set; }

        public FloatRange(float start, float end)
        {
            Start = start;
            End = end;
        }

        public float Length
        {
            get { return End - Start; }
            // Setting the length keeps Start and moves End, so Start 2 with a length of 5 gives
            // End 7; a negative value puts End before Start.
            set { End = Start + value; }
        }

        public void Shift(float shift)
        {
            Start += shift; 
            End += shift;
        }

        public int CompareTo(FloatRange other)
        {
            // Ends are ignored, so (0,5) and (0,9) compare as equal.
            if (other.Start < Start) return 1;
            else if (other.Start != Start) return -1;
            return 0;
            //Just comparing starting points, since
            //we're using this in a sorted list ourselves.
        }

        public int CompareTo(object obj)
        {
            // A null or any other type throws instead of being ordered.
            if (obj is FloatRange)
            {
                FloatRange fRange = (FloatRange)obj;
                return CompareTo(fRange);
            }
            else
                throw new ArgumentException("Object must be of type FloatRange", "obj");
        }
    }
}
