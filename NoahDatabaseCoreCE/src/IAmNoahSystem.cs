/*
 * Internal interface with one method, hidden from COM by ComVisible(false).
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
internal interface IAmNoahSystem
{
	void yesiam();
}
