/*
 * Contract for persisted models: an untyped Key plus account id, active flag and settable created
 * and modified audit fields.
 */
using System;

namespace ElraLia.Platform.Models
{
    public interface IDatabaseModel
    {
        object Key { get; set; }

        long CreatedById { get; set; }

        long ModifiedById { get; set; }

        DateTimeOffset ModifiedDate { get; set; }

        DateTimeOffset CreatedDate { get; set; }

        bool IsActive { get; set; }

        long AccountId { get; set; }
    }
}
