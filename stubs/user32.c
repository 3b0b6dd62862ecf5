/* Stand-in for Windows' user32.dll, not the real library: only SystemParametersInfo, which has no
 * cursors to reload here and reports success. Built as libuser32.so for Mono. */
int SystemParametersInfo(unsigned int action,unsigned int param,void *data,unsigned int update)
{
    return 1;
}
