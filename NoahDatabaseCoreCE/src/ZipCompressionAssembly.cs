/*
 * Enumerates compression-assembly choices; None is zero, so it is the default value.
 */
namespace NoahDatabaseCoreCE
{
	internal enum ZipCompressionAssembly
	{
		None = 0,
		Java = 1,
		ICSharpLib = 2,
	}
}
