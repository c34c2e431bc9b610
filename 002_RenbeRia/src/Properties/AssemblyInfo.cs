using System.Runtime.CompilerServices;

// The tests reach the library's internal services
[assembly: InternalsVisibleTo("Tests")]
