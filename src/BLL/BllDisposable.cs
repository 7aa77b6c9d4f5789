// BLL.BllDisposable: the base class of the reports, a disposable business-layer object.
using System;

namespace BLL
{
    public class BllDisposable : IDisposable
    {
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
