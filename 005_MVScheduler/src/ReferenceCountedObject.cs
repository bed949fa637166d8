/*
 * Counts each live instance against AMSComServer.Instance: the constructor locks it, and the
 * finalizer unlocks it after garbage collection.
 */
using System.Runtime.InteropServices;

namespace MVScheduler
{
    [ComVisible(false)]
    public class ReferenceCountedObject
    {
        public ReferenceCountedObject()
        {
            AMSComServer.Instance.Lock();
        }

        ~ReferenceCountedObject()
        {
            AMSComServer.Instance.Unlock();
        }
    }
}
