/*
 * Stand-in for SlimDX's Result: the HRESULT of a call (0: success).
 */
namespace SlimDX
{
    /// <summary>
    /// The outcome of a device call.
    /// </summary>
    public struct Result
    {
        public Result(int code)
        {
            Code = code;
        }

        /// <summary>
        /// The HRESULT.
        /// </summary>
        public int Code { get; }
    }
}
