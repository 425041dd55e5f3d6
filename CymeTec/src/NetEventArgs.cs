/*
 * Declares the handler signature for events that pass a sender and NetEventArgs.
 */
namespace CymeTec
{
	public delegate void NetEventHandler( object sender, NetEventArgs e );
}
