/*
 * Plain data records for a job, its setup, its recipes and pairs of recipes; MainJob keys jobs and
 * containers by these Ids as strings and picks the registered job type by JobType.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Valritix.Auto.Exceptions;

namespace Valritix.Auto
{
    public class JobEntity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SetupId { get; set; }
        public List<string> RecipeIds { get; set; }
    }

    public class RecipeEntity : IEntity, ICloneable
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string JobType { get; set; }
        public string Comment { get; set; }
        public string SetupId { get; set; }

        /// <summary>
        /// A shallow copy, which is independent here because every property is a Guid or a string.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class SetupEntity : IEntity, ICloneable
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string JobType { get; set; }
        public string Comment { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class RecipeGroupEntity
    {
        public Guid Id { get; set; }
        public Guid A_Id { get; set; }
        public Guid B_Id { get; set; }
    }
}
