// Tells the main page (DorisMain.OnBrowserResize) the window height when the window is resized,
// so that the grid's page size follows it.
window.ResizeHelper = {
    registerResizeCallback: function (dotNetHelper) {
        window.addEventListener("resize", function () {
            dotNetHelper.invokeMethodAsync("OnBrowserResize", window.innerHeight);
        });
    },
    getWindowHeight: function () {
        return window.innerHeight;
    }
};
