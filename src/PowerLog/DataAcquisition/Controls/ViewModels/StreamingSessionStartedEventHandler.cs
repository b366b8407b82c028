/*
 * Declares the handler signature for the streaming-session-started event, taking a sender and its
 * arguments.
 */
namespace DataAcquisition.Controls.ViewModels
{
    public delegate void StreamingSessionStartedEventHandler ( object sender,
                                                               StreamingSessionStartedEventArgs e );
}
