/*
 * Row version bytes that Entity Framework checks for concurrent edits.
 */
using System.ComponentModel.DataAnnotations;

namespace Lanvivik.CSharp.Extensions.Repository
{
    public interface IVersioning
    {
        [Timestamp]
        [ConcurrencyCheck]
        byte[] Version { get; set; }
    }
}
