using System;
using System.Collections.Generic;
using System.Text;
using NorreTo.Diagnostics;

namespace MatchWords.ViewModel
{
    // When acquired with the autoRelease option, a new instance is obtained for each call, and is strongly
    // discouraged from being held for any length of time since doing so would reduce the effectiveness
    // of reusing the pooled memory since the unreleased instance is temporarily taken out of circulation.
    // When acquired without the autoRelease option, it is merely the caller's responsibility to release the
    // instance when it is finished. Failure to release the instance back to the pool will lead to starvation.
    //
    // It is not unreasonable to keep a StringBuilder instance for a very long time, like for a very long data
    // set, but that is better handled by just creating the final StringBuilder with the right size rather than
    // trying to reuse a few long or tall StringBuilder instances.
    internal sealed class PooledStringBuilder
    {
        /// <summary>
        /// Reuses a pooled instance when one is free; a new one is created only when the pool is
        /// empty.
        /// </summary>
        public static PooledStringBuilder Acquire(bool autoRelease = false)
        {
            PooledStringBuilder result;
            lock (_SyncObject)
            {
                if (_Pool.Count > 0)
                {
                    result = _Pool.Dequeue();
                    // Clears the released mark so ToString and Release work again on the reused
                    // instance.
                    result._isDisposed = false;
                }
                else
                {
                    Trace.Write(0x76978D71, "Creating new pooled StringBuilder");
                    result = new PooledStringBuilder();
                }
                // The mode is set on each acquire, because a pooled instance may have been used
                // with the other mode.
                result._autoRelease = autoRelease;
            }
            return result;
        }

        private PooledStringBuilder()
        {
            _innerStringBuilder = new StringBuilder();
        }

        public void Release()
        {
            lock (_SyncObject)
            {
                // The flag makes a second Release do nothing, so one instance is never queued
                // twice.
                if (!_isDisposed)
                {
                    _innerStringBuilder.Clear();
                    _Pool.Enqueue(this);
                    _isDisposed = true;
                }
            }
        }

        public override string ToString()
        {
            string result;
            lock (_SyncObject)
            {
                // Reading after release throws, because the instance may already belong to another
                // caller.
                if (_isDisposed)
                    throw new ObjectDisposedException(nameof(PooledStringBuilder));
                result = _innerStringBuilder.ToString();
                // In auto-release mode reading the text returns the instance to the pool, so it
                // must not be used afterwards.
                if (_autoRelease)
                {
                    _innerStringBuilder.Clear();
                    _Pool.Enqueue(this);
                    _isDisposed = true;
                }
            }
            return result;
        }

        #region Delegate methods

        public char this[int index] { get { return _innerStringBuilder[index]; } }

        public int Length { get { return _innerStringBuilder.Length; } set { _innerStringBuilder.Length = value; } }

        public void Append(StringBuilder value)
        {
            if (value != null)
                _innerStringBuilder.Append(value);
        }

        public void Append(string value)
        {
            if (value != null)
                _innerStringBuilder.Append(value);
        }

        public void Append(char value)
        {
            _innerStringBuilder.Append(value);
        }

        /// <summary>
        /// The format and arguments are applied by the standard composite formatting of
        /// StringBuilder.
        /// </summary>
        public void AppendFormat(FormattableString formattable)
        {
            _innerStringBuilder.AppendFormat(formattable.Format, formattable.GetArguments());
        }

        public void Remove(int startIndex, int length)
        {
            _innerStringBuilder.Remove(startIndex, length);
        }

        /// <summary>
        /// The returned builder is shared with the pool, so it must not be kept after release.
        /// </summary>
        public static implicit operator StringBuilder(PooledStringBuilder pooledStringBuilder)
        {
            return pooledStringBuilder._innerStringBuilder;
        }

        #endregion

        private static readonly Queue<PooledStringBuilder> _Pool = new Queue<PooledStringBuilder>();
        private static readonly object _SyncObject = new object();

        private StringBuilder _innerStringBuilder;
        private bool _isDisposed;
        private bool _autoRelease;
    }
}
