/* Stand-in for user32's RegisterPowerSettingNotification under Mono, which has no user32: Mono
   loads libUser32.so from beside FlipController.exe. It registers nothing and returns a handle;
   lid broadcasts come from whoever plays Windows' part. */
void *RegisterPowerSettingNotification(void *recipient, void *powerSettingGuid, int flags)
{
    return (void *)1;
}
