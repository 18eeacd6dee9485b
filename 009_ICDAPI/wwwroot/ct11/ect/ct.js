// Coding tool: searches the service's own search route while the user types and lists code and title of each match.
(function () {
    var settings = window.ctSettings;
    var input = document.getElementById('ct-search');
    var list = document.getElementById('ct-results');
    var timer;

    input.addEventListener('input', function () {
        clearTimeout(timer);
        timer = setTimeout(search, 300);
    });

    function search() {
        var q = input.value.trim();
        if (!q) {
            list.innerHTML = '';
            return;
        }

        var url = settings.apiBaseUrl + '/icd/entity/search?q=' + encodeURIComponent(q) + '&releaseId=' + encodeURIComponent(settings.releaseId) + '&highlightingEnabled=false';
        fetch(url, { headers: { 'Accept': 'application/json', 'API-Version': 'v2', 'Accept-Language': settings.language } })
            .then(function (r) { return r.json(); })
            .then(function (result) {
                list.innerHTML = '';
                (result.destinationEntities || []).forEach(function (e) {
                    var li = document.createElement('li');
                    var code = document.createElement('span');
                    code.className = 'code';
                    code.textContent = e.theCode || '';
                    li.appendChild(code);
                    li.appendChild(document.createTextNode(' ' + e.title));
                    list.appendChild(li);
                });
                if (!list.children.length) {
                    list.textContent = settings.noResults;
                }
            });
    }
})();
