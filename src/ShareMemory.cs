/*
 * Plain holder that pairs an index with a shared-memory helper and two state flags.
 */
using System;

namespace Sense.Algorithm.Silicon
{
    public class ShareMemory
    {
        public int Index{ get; set; }

        public ShareMemoryHelper shm { get; set; }

        public bool IsCreated { get; set; }
        public bool IsReady { get; set; }
    }
}
