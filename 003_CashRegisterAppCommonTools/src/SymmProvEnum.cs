namespace CashRegisterApp.Common.Tools
{
    /// <summary>
    /// 加密提供者
    /// </summary>
    public enum SymmProvEnum
    {
        /// <summary>
        /// DES Provider
        /// </summary>
        DES,

        /// <summary>
        /// RC2 Provider
        /// </summary>
        RC2,

        /// <summary>
        /// Rijndael Provider
        /// </summary>
        Rijndael,

        /// <summary>
        /// TripleDES Provider
        /// </summary>
        TripleDES,
        
        /// <summary>
        /// MD5 Provider
        /// </summary>
        MD5,

        /// <summary>
        /// SHA1 Provider
        /// </summary>
        SHA1,

        /// <summary>
        /// RSA Provider
        /// </summary>
        RSA
    }
}
