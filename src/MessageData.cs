/*
 * Holds one message: sender and receiver ids, an event type, and payload objects that start empty.
 */
using System.Collections.Generic;

public partial class MessageData {
    public MessageData() {
        Data = new List<object>();
    }

    public int To {get;set;}
    public int From {get;set;}
    public int EventType {get;set;}
    public List<object> Data {get;set;}
}
