/*
 * Packs a payment with its parameters for the terminal server: JSON, gzipped.
 */
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using Garvifen.BusinessObjects.Payments;

namespace Garvifen.BusinessObjects.Archiver
{
    public static class Archiver
    {
        public static byte[] ArchiveObject(this Payment payment)
        {
            // The GZipStream must be disposed before ToArray so its final block is written; the
            // MemoryStream still allows ToArray after it is closed.
            var stream = new MemoryStream();
            using (var zip = new GZipStream(stream, CompressionLevel.Optimal))
                JsonSerializer.Serialize(zip, payment);
            return stream.ToArray();
        }

        public static Payment ExtractPayment(byte[] paymentZip)
        {
            // Disposing the GZipStream also disposes the MemoryStream it wraps.
            using var zip = new GZipStream(new MemoryStream(paymentZip), CompressionMode.Decompress);
            return JsonSerializer.Deserialize<Payment>(zip);
        }
    }
}
