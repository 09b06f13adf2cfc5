/*
 * Entity contract exposing a readable and settable IsSystemValue flag.
 */
namespace Lanvivik.CSharp.Extensions.Repository
{
    public interface ISystemValue
    {
        bool IsSystemValue { get; set; }
    }
}
