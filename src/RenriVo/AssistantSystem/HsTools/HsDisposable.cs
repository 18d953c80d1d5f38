using System;

namespace RenriVo.AssistantSystem.HsTools
{
    /// <summary>
    /// Dispose pattern base: Dispose calls Release(true) once; a finalizer that runs without it
    /// calls Release(false), where only unmanaged state may be touched.
    /// </summary>
    public abstract class HsDisposable : IDisposable
    {
        private bool _isDisposed = false;

        ~HsDisposable()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool bUserDispose)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            Release(bUserDispose);
        }

        protected abstract void Release(bool bUserDispose);
    }
}
