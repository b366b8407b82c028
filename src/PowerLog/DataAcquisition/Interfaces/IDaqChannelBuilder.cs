/*
 * Fluent builder chaining other builders or regex-located actors, with optional arguments, into a
 * channel.
 */
namespace DataAcquisition.Interfaces;

public interface IDaqChannelBuilder
{
	IDaqChannelBuilder Append(IDaqChannelBuilder consumer);

	IDaqChannelBuilder Append(string regex, object? arguments);

	IDaqChannelBuilder Append(string regex);

    IDaqChannel Build();
}
