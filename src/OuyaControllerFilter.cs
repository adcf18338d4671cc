/*
 * Smooths stepped analog readings by learning which magnitudes each controller axis actually
 * reports and stretching each observed range up to the next one. getFilteredAxisValue looks up one
 * Filter per controller id, axis and direction, so positive and negative halves keep separate
 * histories. Each Filter holds a linked list of buckets sorted by minimum, with no overlaps. Each
 * raw value either falls inside a bucket or adds a new one; new buckets merge with close
 * neighbours. The value is then linearly remapped within its bucket, and the sign is restored at
 * the end.
 */
using System.Collections.Generic;

public class OuyaControllerFilter
{
    /// <summary>
    /// A bucket is one range of magnitudes [mMinVal, mMaxVal] that has been seen; it starts as a
    /// single point and widens only when merged with its successor.
    /// </summary>
    protected class Filter
    {
        private class Bucket
        {
            public Bucket(float initialValue)
            {
                mMinVal = mMaxVal = initialValue;
            }
            
            public float mMinVal;
            public float mMaxVal;
            public Bucket next;
        };
        
        private Bucket mBuckets = null;
        private bool mIsOuyaController = false;
        
        public Filter()
        {
            mIsOuyaController = true;
        }
        
        public float filter(float rawValue)
        {
            if (!mIsOuyaController)
            {
                return rawValue;
            }
            
            // Only the magnitude is bucketed; a raw value of exactly zero takes sign -1 and still
            // comes back as zero.
            float sign = rawValue > 0 ? 1 : -1;
            float magnitude = rawValue * sign;
            
            Bucket previous = null;
            Bucket bucket = mBuckets;
            bool added = false;
            
            // Walks the sorted list: a value above a bucket's max moves on, a value below the next
            // bucket's min gets a new point bucket inserted there, and a value past the last
            // bucket is appended. Afterwards `bucket` holds the range containing the value unless
            // one was added.
            for (;;)
            {
                if (bucket == null)
                {
                    Bucket bucketNew = new Bucket(magnitude);
                    if (previous != null)
                    {
                        previous.next = bucketNew;
                    }
                    else
                    {
                        mBuckets = bucketNew;
                    }
                    added = true;
                    break;
                }
                else
                if (magnitude < bucket.mMinVal)
                {
                    Bucket bucketNew = new Bucket(magnitude);
                    if (previous != null)
                    {
                        previous.next = bucketNew;
                    }
                    else
                    {
                        mBuckets = bucketNew;
                    }
                    bucketNew.next = bucket;
                    added = true;
                    break;
                }
                else
                if ((magnitude >= bucket.mMinVal) && (magnitude <= bucket.mMaxVal))
                {
                    break;
                }
                
                previous = bucket;
                bucket = bucket.next;
            }
            
            if (added)
            {
                // reclassify the buckets
                Bucket cursor = mBuckets;
                while (cursor != null)
                {
                    // any buckets less than 5% absolute value are considered to be the same
                    if ((cursor.next != null) && ((cursor.next.mMinVal - cursor.mMaxVal) < 0.05))
                    {
                        cursor.mMaxVal = cursor.next.mMaxVal;
                        cursor.next = cursor.next.next;
                    }
                    else
                    {
                        cursor = cursor.next;
                    }
                }
                
                // find the bucket that we bounce in
                bucket = mBuckets;
                // Merging may have absorbed the new bucket, so the range holding the value is
                // found again by taking the first bucket whose max reaches it.
                while (bucket != null)
                {
                    if (bucket.mMaxVal >= magnitude)
                    {
                        break;
                    }
                    bucket = bucket.next;
                }
            }
            
            // count the number of buckets
            int total = 0;
            Bucket current = mBuckets;
            while (current != null)
            {
                ++total;
                current = current.next;
            }
            
            // don't remap the top most bucket
            if (bucket.next != null)
            {
                // A zero-width or near-zero bucket would divide by zero or almost zero, so the
                // value snaps to the bucket's minimum.
                if (bucket.mMaxVal == bucket.mMinVal || bucket.mMaxVal < 0.001f)
                {
                    magnitude = bucket.mMinVal;
                }
                else
                {
                    magnitude = bucket.mMinVal + (magnitude - bucket.mMinVal) * (bucket.next.mMinVal - bucket.mMinVal) / (bucket.mMaxVal - bucket.mMinVal);
                }
            }

            return magnitude * sign;
        }
    }

    Dictionary<int, List<Filter>> mFilters = new Dictionary<int, List<Filter>>();

    public OuyaControllerFilter()
    {
    }

    public float getFilteredAxisValue( int id, int axis, float rawValue)
    {
        return getFilter(id, axis, rawValue).filter(rawValue);
    }

    Filter getFilter(int id, int axis, float rawValue)
    {
        List<Filter> filters = null;
        if (mFilters.ContainsKey(id))
        {
            filters = mFilters[id];
        }
        if (filters == null)
        {
            filters = new List<Filter>();
            mFilters[id] = filters;
        }

        // * 2 since there are two values - up and down or left and right
        int index = axis * 2 + (rawValue > 0 ? 1 : 0);
        // Pads the list with nulls up to the index, so axes can be seen in any order. Filters are
        // then created lazily on first use.
        if ( index > (filters.Count - 1))
        {
            int newEntries = index - (filters.Count - 1);
            for( int i=0;i<newEntries;++i)
            {
                filters.Add(null);
            }
        }

        Filter filter = filters[ index ];
        if (filter == null)
        {
            filter = new Filter();
            filters[ index ] = filter;
        }
        
        return filter;
    }
}
