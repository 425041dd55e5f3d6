/*
 * Holds a Bitmap behind a lock and keeps two static counters, shared by all instances, of how many
 * images were stored and how many were released. Reads hand out a fresh copy, so callers never
 * touch the stored bitmap. Each locked access waits at most Timeout for the lock: a read that
 * times out gets null, and a write that times out is dropped. Dispose frees the stored bitmap, and
 * the finalizer also runs it.
 */
using System;
using System.IO;
using System.Threading;
using System.Drawing;

namespace CymeTec
{
    /// <summary>
    /// Wrapper over the Image/Bitmap class to track objects lifetime
    /// </summary>
	public class CMImage
	{
        /// <summary>
        /// Incremented only for non-null assignments that got the lock; comparing it with Destroyed
        /// shows how many images are still alive.
        /// </summary>
        public static int Created = 0;
        public static int Destroyed = 0;
        object ImageLocker = new object();
        private Bitmap _Image;
        public Bitmap Image
        {
            get
            {
                Bitmap imageCopy = null;
                // The returned copy belongs to the caller, who must dispose it; null also comes
                // back when nothing is stored.
                if (Monitor.TryEnter(ImageLocker, Timeout))
                {
                    try
                    {
                        if (_Image != null)
                            imageCopy = new Bitmap(_Image);
                    }
                    finally
                    {
                        Monitor.Exit(ImageLocker);
                    }
                }               

                return imageCopy;
            }
            set
            {
                if (Monitor.TryEnter(ImageLocker, Timeout))
                {
                    try
                    {
                        _Image = value;
                        if (value != null)
                            Interlocked.Increment(ref Created);
                    }
                    finally
                    {
                        Monitor.Exit(ImageLocker);
                    }
                }
            }
        }

        static readonly TimeSpan Timeout = TimeSpan.FromMilliseconds(500);

        public CMImage(Bitmap image)
        {
            Image = image;
        }

        /// <summary>
        /// A null stream leaves the wrapper empty and Created unchanged.
        /// </summary>
        public CMImage(MemoryStream image)
        {
            if (image == null)
                return;
            // The bitmap reads from its stream for as long as it lives, so the copy stays open.
            var ms = new MemoryStream(image.ToArray());
            Image = (Bitmap)Bitmap.FromStream(ms);
        }

        /// <summary>
        /// The null check runs before locking, so a call after the first, or on an empty wrapper,
        /// returns at once without touching Destroyed.
        /// </summary>
        public void Dispose()
        {
            if (_Image == null)
                return;

            if (Monitor.TryEnter(ImageLocker, Timeout))
            {
                try
                {
                    _Image.Dispose();
                    _Image = null;
                    Interlocked.Increment(ref Destroyed);
                }
                finally
                {
                    Monitor.Exit(ImageLocker);
                }
            }
        }

        ~CMImage()
        {
            Dispose();
        }
    }
}
