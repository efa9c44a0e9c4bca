/*
 * Stand-in for kernel32.dll's FreeConsole, which SupportAssistInstallerWrapper.exe calls first. Mono maps
 * kernel32.dll to its own process, so this library, preloaded with LD_PRELOAD, supplies the symbol. There is
 * no Windows console to detach from: it reports success, as FreeConsole does.
 */
int FreeConsole(void)
{
    return 1;
}
