/*
 * Copies the 32-bit minizip file-info struct into the 64-bit one field by field. This lets the
 * 32-bit decompressor return the same struct type that ZipInputReader reads for both variants.
 */
using Ellavan.Common.Compression.Zlib.MiniZip.Core.Interop.Decompressor;

namespace Ellavan.Common.Compression
{
    internal class ZipNativeConverter
    {
        internal static unz_file_info64_s ConvertTo(unz_file_info_s unzFileInfoS)
        {
            // Only the listed fields are copied; the name, extra-field and comment sizes travel
            // with the struct so the caller can size its buffers.
            var unzFileInfo64S = new unz_file_info64_s
            {
                version = unzFileInfoS.version,
                version_needed = unzFileInfoS.version_needed,
                flag = unzFileInfoS.flag,
                compression_method = unzFileInfoS.compression_method,
                dosDate = unzFileInfoS.dosDate,
                crc = unzFileInfoS.crc,
                compressed_size = unzFileInfoS.compressed_size,
                uncompressed_size = unzFileInfoS.uncompressed_size,
                size_filename = unzFileInfoS.size_filename,
                size_file_extra = unzFileInfoS.size_file_extra,
                size_file_comment = unzFileInfoS.size_file_comment,
                disk_num_start = unzFileInfoS.disk_num_start,
                internal_fa = unzFileInfoS.internal_fa,
                external_fa = unzFileInfoS.external_fa,
                tmu_date = unzFileInfoS.tmu_date
            };
            return unzFileInfo64S;
        }
    }
}
