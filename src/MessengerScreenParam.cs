/*
 * Carries a previous screen type together with a message list.
 */
using System.Collections.Generic;

public class MessengerScreenParam
{
    public ScreenType prevScreenType;
    public List<MessagesManager.MessageModel> messages;
}
