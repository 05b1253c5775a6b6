/*
 * Music track ids start at 1, so zero names no track.
 */
namespace iBM_XNA
{
    enum Musics
    {
        kMusic_Title	= 1,
        kMusic_Main		= 2,
        kMusic_Water	= 3,
    }
}
