/*
 * Hands out unique unsigned integer cookies, counting up from a starting value, and recycles
 * released ones. FreeCookie first dequeues a previously released cookie, in release order, and
 * takes the next counter value only when none is queued. ReleaseCookie accepts only values already
 * handed out. Reset forgets all released cookies and restarts the counter.
 */
using System.Collections.Generic;

using Siemens.SAF.Libraries.Infrastructure.BTrace;

using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    public class VCCookieHandler : IVCCookieHandler
    {
        #region member

        /// <summary>
        /// Lower bound for valid cookies and the value Reset returns the counter to; it is 0 unless
        /// the constructor is given a value.
        /// </summary>
        readonly uint _initialCookie;
        Queue<uint> _freeCookies;
        uint _nextCookie;

        #endregion

        #region public interfaces

        public VCCookieHandler()
        {
            _initialCookie = 0;
            _freeCookies = new Queue<uint>();
            Reset();
        }

        public VCCookieHandler(uint firstCookie)
        {
            _initialCookie = firstCookie;
            _freeCookies = new Queue<uint>();
            Reset();
        }

        public uint FreeCookie
        {
            // Each read of this property allocates a cookie, so reading it twice hands out two.
            get { return this.GetCookie(); }
        }

        public bool ReleaseCookie(uint cookie)
        {
            if (!this.IsValidCookie(cookie))
            {
                return false;
            }

            if (_freeCookies == null)
            {
                return false;
            }
            _freeCookies.Enqueue(cookie);

            return true;
        }

        public void Reset()
        {
            if (_freeCookies != null)
            {
                _freeCookies.Clear();
            }

            _nextCookie = _initialCookie;
        }

        #endregion

        #region private busyness

        private bool IsValidCookie(uint cookie)
        {
            // Accepts only values from the first cookie up to below _nextCookie, that is, values
            // already handed out.
            return cookie >= _initialCookie && cookie < _nextCookie;
        }

        private uint GetCookie()
        {
            // This value is captured before any increment. For example, starting at 5 and handing
            // out 5, 6 and 7, then releasing 6, the next two reads return 6 from the queue and
            // then 8.
            uint freeCookie = _nextCookie;
            if (this.HasFreeCookies())
            {
                VCResult<uint> cookieResult = this.GetAndRemoveFreeCookie();
                if (cookieResult.Succeeded)
                {
                    return cookieResult.Value;
                }
            }

            // The counter advances only when no released cookie was reused.
            _nextCookie++;
            return freeCookie;
        }

        private bool HasFreeCookies()
        {
            if (_freeCookies == null)
            {
                return false;
            }

            return _freeCookies.Count > 0;
        }

        private VCResult<uint> GetAndRemoveFreeCookie()
        {
            if (_freeCookies == null)
            {
                return new VCResult<uint>();
            }

            uint freeCookie = 0;
            try
            {
                freeCookie = _freeCookies.Dequeue();
            }
            catch (System.InvalidOperationException ex)
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err(),"InvalidOperationException: {0}", ex.ToString());
                return new VCResult<uint>();
            }
            return new VCResult<uint>(freeCookie, true);
        }
        #endregion
    }
}
