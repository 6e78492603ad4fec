namespace PolaroidCompany
{
    // Cfg.Lang의 선택지. 이름이 설정 파일에 그대로 적히므로 바꾸지 않는다.
    internal enum Language { Korean, English, Chinese, Japanese }
}
