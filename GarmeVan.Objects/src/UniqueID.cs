/*
 * Hands out process-wide sequential ids starting at 0 under a lock, and throws once the counter
 * reaches Int32.MaxValue.
 */
using System;
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects
{
  public class UniqueID : IUniqueID
  {
    static private object syncObject = new Object();
    static private Int32 nextId = 0;

    static public Int32 Next()
    {
      lock(syncObject)
      {
        // So Int32.MaxValue itself is never issued.
        if (nextId == Int32.MaxValue)
        {
          throw new OverflowException("Next unique id exceeds MaxInt!");
        }

        return nextId++;
      }
    }

    public Int32 next()
    {
      return Next();
    }
  }
}
