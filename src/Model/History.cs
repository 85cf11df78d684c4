/*
 * Plain record of one produced file: id, name, an Img string, size text, byte size and creation
 * time. It has no behaviour.
 */
using System;

namespace GifClient.Model
{
    public class History
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Img { get; set; }
        public string Size { get; set; }
        public long FileSize { get; set; }
        public DateTime CreateTime { get; set; }

    }
}
