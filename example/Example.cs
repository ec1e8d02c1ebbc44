/*
 * Subscribes two listeners to a weak event and raises it, then unsubscribes the second and raises
 * again, so only the first listener prints the second time.
 */
#:project ../src/Aldario.Common.WeakEvents.csproj
using Aldario.Common.WeakEvents;

var clicked = new WeakEvent<EventHandler>();
var first = new Listener("first");
var second = new Listener("second");
clicked.AddHandler(first.OnClicked);
clicked.AddHandler(second.OnClicked);
clicked.Raise("button", EventArgs.Empty);
Console.WriteLine("second removed");
clicked.RemoveHandler(second.OnClicked);
clicked.Raise("button", EventArgs.Empty);

class Listener(string name)
{
	public void OnClicked(object? sender, EventArgs e)
	{
		Console.WriteLine($"{name} got {sender}, {e}");
	}
}
