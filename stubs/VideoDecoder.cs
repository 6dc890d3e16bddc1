// Stand-in for the video decoder plug-in: opens a file, plays, loops and is disposed; it decodes no frames.
using System.IO;

public class VideoDecoder
{
    public bool loop;
    public string path;
    public bool isopen, isplaying;

    public bool open(string file)
    {
        path = file;
        isopen = File.Exists(file);
        return isopen;
    }
    public void play() { isplaying = isopen; }
    public void dispose()
    {
        isopen = false;
        isplaying = false;
    }
}
