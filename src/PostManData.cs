/*
 * Plain serializable records for a message: PostManData holds an id, a channel and a Data record.
 * The Data record carries two times, text, type, count and room, plus a Source with id, name and
 * self.
 */
using System;
using UnityEngine;



[Serializable]
public class Source
{
    
    public string id;
    public string name;
    public string self;
}



[Serializable]
public class Data
{
    
    public DateTime creationTime;
    public DateTime time;
    public string id;
    public string self;
    public Source source;
    public string text;
    public string type;
    public string count;
    public string room;
}

[Serializable]
public class PostManData
{
    public string id;
    public Data data;
    public string channel;
}
