/*
 * Outcome of a decompression: Errors false means success, and ErrorMessage is then left null.
 */
namespace CompressProject
{
    public class GZipResult
    {
        public bool Errors { get; set; }
        public string ErrorMessage { get; set; }
    }
}
