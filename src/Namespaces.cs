// Namespaces that scripts import but call nothing from; declared here so that their using lines resolve.
namespace Helper { }
namespace XMLData { }
namespace play.Utils { }
namespace galvelor.Utils { }
namespace SimpleJSON { }
namespace EasyWebCam.Interface { }
