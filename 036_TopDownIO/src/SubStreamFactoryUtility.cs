/*
 * Extension helpers that ask an ISubStreamFactory for its total length, then request either a
 * trailing span or the whole content as one stream. Both throw a TopDownException when the total
 * length is unknown.
 */
using System.IO;
using System.Threading.Tasks;
using System.Threading;

namespace TopDown.IO;

public static class SubStreamFactoryUtility
{
    public static async Task<Stream> GetStreamFromEnd(this ISubStreamFactory factory, int length, CancellationToken cancellationToken = default)
    {
        long? totalLength = await factory.GetTotalLength(cancellationToken);
        if(totalLength == null)
        {
            throw new TopDownException("Could not get total length");
        }

        // The start is total minus length; for example, a total of 1000 and a length of 100
        // requests start 900 with length 100.
        return await factory.GetStream(totalLength.Value - length, length, cancellationToken);
    }

    public static async Task<Stream> GetTotalStream(this ISubStreamFactory factory, CancellationToken cancellationToken = default)
    {
        long? totalLength = await factory.GetTotalLength(cancellationToken);
        if(totalLength == null)
        {
            throw new TopDownException("Could not get total length");
        }

        // The whole content is requested as one span from position 0 with the full total length.
        return await factory.GetStream(0, totalLength.Value, cancellationToken);
    }
}
