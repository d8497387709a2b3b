// Namespaces that first-commit files name in a using (GameScript: UI, MessengerScreenUI: Hello); none of their members is used here.
namespace UI { }
namespace Hello { }
