/*
 * A contract for asynchronously sharing a URI together with a title.
 */
using System;
using System.Threading.Tasks;

namespace MobileClient.Platforms
{
    public interface IShare
    {
        Task ShareAsync(Uri uri, string title);
    }
}
