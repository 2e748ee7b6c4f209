// Stand-in for the TNet networking plug-in: filled in by the TNet stand-in work.
namespace TNet { }
