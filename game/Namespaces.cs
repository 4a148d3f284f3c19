// The namespaces that the scripts' using lines name; no type in them is used.
namespace ZalraVik { }
namespace Eye { }
namespace Eye.Opencv { }
