using System.Runtime.CompilerServices;

// The tray program's download helper reads the HttpClient of the update and storage clients
[assembly: InternalsVisibleTo("rensaRen")]
