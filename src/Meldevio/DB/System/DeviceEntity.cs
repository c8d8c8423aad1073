/*
 * Data records for a device: a Guid Id from the shared base plus a name and a usage flag.
 */
using Meldevio.DB.System;
using System;

namespace Meldevio.DB.System
{
    public abstract class EntityBase
    {
        public Guid Id { get; set; }
    }

    public class DeviceEntity : EntityBase
    {
        public bool OperationUsed { get; set; }
        public string Name { get; set; }
    }
}
