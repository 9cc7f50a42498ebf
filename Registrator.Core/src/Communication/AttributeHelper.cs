/*
 * Three attributes, Get, Key and Post, each carrying a single string Key set through its
 * constructor.
 */
using System;
namespace Registrator.Core.Communication
{
    public class GetAttribute : Attribute
    {
        public string Key { get; set; }
        public GetAttribute(string key)
        {
            Key = key;
        }
    }

    public class KeyAttribute : Attribute
    {
        public string Key { get; set; }
        public KeyAttribute(string key)
        {
            Key = key;
        }
    }

    public class PostAttribute : Attribute
    {
        public string Key { get; set; }

        public PostAttribute(string key)
        {
            Key = key;
        }
    }
}
