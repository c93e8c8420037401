// The request/reply command processors import this namespace; nothing in it is used yet.
namespace DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors.Transaction
{
}
