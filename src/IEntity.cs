/*
 * Cloneable entity contract with a Guid Id, a name, a job type and a comment.
 */
using System;
using Valritix.File.Extension;
namespace Valritix.Auto
{
    public interface IEntity : ICloneable
    {
        Guid Id { get; set; }

        string Name { get; set; }

        string JobType { get; set; }

        string Comment { get; set; }
    }
}
