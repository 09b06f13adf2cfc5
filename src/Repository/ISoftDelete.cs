/*
 * Entity contract: a deletion flag plus the time of last update.
 */
using System;

namespace Lanvivik.CSharp.Extensions.Repository
{
    public interface ISoftDelete
    {
        bool IsDeleted { get; set; }
        DateTime UpdatedAt { get; set; }
    }
}
