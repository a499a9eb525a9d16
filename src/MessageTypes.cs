// Names are the data strings of Facebook requests.
public enum MessageTypes
{
	ALL,
	REQUEST_ENERGY,
	REQUEST_TICKET,
	SEND_ENERGY,
	SEND_TICKET
}
